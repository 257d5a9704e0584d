/*
 * Applies the held item's effect once per attack. When attacking turns on, it looks up the weapon
 * name in the item dictionary and feeds the value to stamina for "Water", or to life for any other
 * item.
 */
using UnityEngine;

public class Food : MonoBehaviour
{
    bool activeOnce = false;
    GameObject parentPlayer;

    void Start()
    {
        parentPlayer = transform.root.gameObject;
    }

    void Update()
    {
        if (parentPlayer.GetComponent<PlayerController>().IsAttacking() && !activeOnce)
        {
            if (parentPlayer.GetComponent<PlayerHability>().GetWeapon() == "Water")
            {
                parentPlayer.GetComponent<PlayerHability>().SetBufferStamina(ScriptableDictionnary.Instance.itemDictionnary[parentPlayer.GetComponent<PlayerHability>().GetWeapon()]);
            }
            else
            {
                parentPlayer.GetComponent<PlayerHability>().SetBufferLife(ScriptableDictionnary.Instance.itemDictionnary[parentPlayer.GetComponent<PlayerHability>().GetWeapon()]);
            }
        }
        // Storing this frame's attack state makes the effect fire only on the frame attacking
        // starts.
        activeOnce = parentPlayer.GetComponent<PlayerController>().IsAttacking();
    }
}
