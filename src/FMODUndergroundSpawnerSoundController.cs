using FMODUnity;
using UnityEngine;

// Script is added to the Spawner Prefab moving styles
public class FMODUndergroundSpawnerSoundController : MonoBehaviour
{
    [SerializeField] private EventReference _teaseSound, _spawnSound;

    // This sounds used in certain states of the Spawner Scripts
    public void PlayTeaseSound()
    {
        // Played at the spawner's position at call time rather than attached, so it won't follow
        // movement.
        RuntimeManager.PlayOneShot(_teaseSound, transform.position);
    }

    // This sounds used in certain states of the Spawner Scripts
    public void PlaySpawnSound()
    {
        RuntimeManager.PlayOneShot(_spawnSound, transform.position);
    }
}
