using UnityEngine;

/// <summary>
/// Marks where the player enters a stage prefab.
/// </summary>
public class PlayerSpawnPoint : MonoBehaviour
{
    [SerializeField] private Transform spawnPoint;

    public Transform SpawnPoint => spawnPoint != null ? spawnPoint : transform;
}
