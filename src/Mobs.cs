/*
 * Serializable mob entry: id, prefab, and percent spawn chance.
 */
using System;
using UnityEngine;

[Serializable]
public class Mobs
{
    public string id;
    public GameObject mob;
    [Range(0, 100)] public float spawnChance = 50;
}
