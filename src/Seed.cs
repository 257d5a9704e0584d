/*
 * Item asset for a seed, with its growth phases, a harvest count, and a time between phases kept
 * to 0–600 in the Inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Seed", menuName = "Seed")]
public class Seed : Item
{
    public enum seedPhase
    {
        seed,
        sprout,
        harvestable
    }

    [Header("Seed info")] public int nbElementHarvested;

    [Header("Seed statistic")] [Range(0, 600)]
    public int timeBetweenPhase;
}
