using System;
using UnityEngine;

/// <summary>
/// Global broadcast of enemy spawns and deaths; listeners filter by the transform they get.
/// </summary>
public static class EnemyEvents
{
    public static event Action<Transform> OnSpawn;
    public static event Action<Transform> OnDeath;

    public static void InvokeOnSpawn(Transform enemy)
    {
        OnSpawn?.Invoke(enemy);
    }

    public static void InvokeOnDeath(Transform enemy)
    {
        OnDeath?.Invoke(enemy);
    }
}
