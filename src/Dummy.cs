/*
 * Damage target: each hit subtracts from the serialized HP, and "Died" is logged whenever HP
 * reaches zero or below.
 */
using UnityEngine;

public class Dummy : MonoBehaviour,IDamageable
{
    [SerializeField]private int HP;
    public virtual void TakeDamage(int _amount, GameObject _target)
    {
        HP -= _amount;
        if (HP <= 0)
        {
            Debug.Log("Died");
        }
    }
}
