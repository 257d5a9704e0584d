/*
 * Swaps the icon object's Image sprite to match the Toggle on this same object: the on sprite when
 * checked, the off sprite otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSprite : MonoBehaviour
{
    [SerializeField] private Sprite button_On;
    [SerializeField] private Sprite button_Off;
    [SerializeField] private GameObject icon;

    public void ChangeSprite()
    {
        if(!GetComponent<Toggle>().isOn)
        {
            icon.GetComponent<Image>().sprite = button_Off;
        }
        else
        {
            icon.GetComponent<Image>().sprite = button_On;
        }
    }
}
