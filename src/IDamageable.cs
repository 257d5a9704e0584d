using UnityEngine;

/// <summary>
/// Anything that takes hits: creatures, players, corpses and training dummies.
/// </summary>
public interface IDamageable
{
    void TakeDamage(int _amount, GameObject _attacker);
}
