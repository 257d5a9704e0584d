/*
 * Gives a monster 3000 life; each TakeDamage removes 2, so Update destroys it after the 1500th
 * hit.
 */
using UnityEngine;

public class TakeDamageMonster : MonoBehaviour
{
    private int life = 3000;

    private void Start()
    {

    }

    private void Update()
    {
        if (life <= 0)
        {
            Destroy(gameObject);
            Debug.Log("bonjour je meurs");
        }
    }

    public void TakeDamage()
    {
        life -= 2;
        Debug.Log("je prends des dégats bonjours" + life);
    }
}
