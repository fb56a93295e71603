using System;
using UnityEngine;

/// <summary>
/// Loot of an enemy: chances (0..1) for a heart and an item, and whether it drops coins.
/// </summary>
[Serializable]
public class DropData
{
    [Range(0, 1)] public float HealthDropChance;
    [Range(0, 1)] public float ItemDropChance;
    public bool IsDropCoins = true;
}
