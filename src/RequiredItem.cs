using System;

/// <summary>
/// One ingredient of a building piece: the item's name and how many it takes.
/// </summary>
[Serializable]
public class RequiredItem
{
    public string Name;
    public int Amout;

    public RequiredItem(string _name, int _amount)
    {
        Name = _name;
        Amout = _amount;
    }
}
