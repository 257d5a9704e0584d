/*
 * Handles unarmed hits: when a trigger in the player hierarchy touches another damageable object
 * while the player attacks with no weapon equipped, it deals damage, spends Fight stamina and
 * grants Fight experience.
 */
using UnityEngine;

public class Punch : MonoBehaviour
{
    private GameObject parentPlayer;
    private int damagePunch = 3;

    private void Awake()
    {
        parentPlayer = transform.root.gameObject;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.transform != gameObject.transform.root)
        {
            if (parentPlayer.GetComponent<PlayerController>().IsAttacking())
            {
                if (parentPlayer.GetComponent<PlayerHability>().GetWeapon() == string.Empty)
                {
                    if (other.gameObject.transform.gameObject.GetComponent<IDamageable>() != null)
                    {
                        // Damage is 3 plus the Fight skill's second effect truncated to int, so an
                        // effect of 2.5 gives 5.
                        other.gameObject.transform.gameObject.GetComponent<IDamageable>().TakeDamage(damagePunch + (int)parentPlayer.GetComponent<PlayerHability>().GetSkills((int)Skills.Fight).GetSecondEffect().GetValueEffet(), parentPlayer);
                        parentPlayer.GetComponent<PlayerHability>().PlayerConsumeStaminaHitting(Skills.Fight);
                        parentPlayer.GetComponent<PlayerHability>().GetSkills((int)Skills.Fight).SetExp(5);
                    }
                }
            }
        }
    }
}
