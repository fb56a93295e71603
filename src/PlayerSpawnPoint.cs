using UnityEngine;

/// <summary>
/// Marks where the player enters a stage prefab: a child of the stage (StageController logs its parent).
/// </summary>
public class PlayerSpawnPoint : MonoBehaviour
{
    [SerializeField] private Transform spawnPoint;

    public Transform SpawnPoint => spawnPoint;
}
