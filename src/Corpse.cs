/*
 * Destructible object that loses health from damage. When health reaches zero or below, it spawns
 * each loot prefab and destroys itself.
 */
using UnityEngine;

public class Corpse : MonoBehaviour, IDamageable
{

    [SerializeField] private int totalHealth;
    private int currentHealth;
    [SerializeField] private GameObject[] loots = new GameObject[0];


    void Start()
    {
        currentHealth = totalHealth;
    }

    public virtual void TakeDamage(int _amount, GameObject _target)
    {
        // Health is not clamped. For example, totalHealth 10 hit for 4, 4, 4 goes to 6, 2, -2 and
        // is destroyed on the third hit.
        currentHealth -= _amount;
        if (currentHealth <= 0)
        {

            foreach (GameObject loot in loots)
            {
                // Spawns at the corpse's position; empty loots drops nothing.
                Instantiate(loot, transform.position, loot.transform.rotation);
            }
            Destroy(gameObject);
        }

    }

}
