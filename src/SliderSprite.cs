/*
 * Shows the off icon when the slider on this object is exactly 0 and the on icon for any other
 * value.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderSprite : MonoBehaviour
{
    [SerializeField] private Sprite sound_On;
    [SerializeField] private Sprite sound_Off;
    [SerializeField] private GameObject icon;

    public void ChangeSprite()
    {
        if (GetComponent<Slider>().value == 0)
        {
            icon.GetComponent<Image>().sprite = sound_Off;
        }
        else
        {
            icon.GetComponent<Image>().sprite = sound_On;
        }
    }
}
