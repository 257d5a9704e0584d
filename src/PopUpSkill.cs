/*
 * Plain record for one skill notice, shaped like PopUpItem but with a level instead of an icon and
 * quantity. RemoveTimer starts at 2 seconds, and ResetTimer returns that same value.
 */
using UnityEngine;

public class PopUpSkill
{
    private string name;
    private int level;
    private float removeTimer = 2f;
    private bool isDisplayed = false;

    public PopUpSkill(string _name, int _level)
    {
        Name = _name;
        Level = _level;
    }

    public string Name { get => name; set => name = value; }
    public int Level
    {
        get => level;

        set => level = value;

    }
    public float RemoveTimer { get => removeTimer; set => removeTimer = value; }
    public bool IsDisplayed { get => isDisplayed; set => isDisplayed = value; }


    public float ResetTimer()
    {
        return 2;
    }
}
