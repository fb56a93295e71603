/*
 * Plays a sound when its particle system gains particles, and turns each particle that hits the
 * player into a seed object gathered under the player's seed manager, creating that manager on
 * first use; particles hitting a ball only play a sound.
 */
using FMODUnity;
using UnityEngine;

public class FlowerSeed : MonoBehaviour
{
    [SerializeField] private GameObject prefab;
    [SerializeField] private GameObject flowerSeedManagerPrefab;
    [SerializeField] private Sprite[] sprites;

    [SerializeField]
    private EventReference _ballHitSound;
    [SerializeField]
    private EventReference _seedSpawnSound;

    [SerializeField] private ParticleSystem _seedParticleSystem;
    
    private int _lastParticleCount;
    private int _currentParticleCount;


    void Update()
    {
        _currentParticleCount = _seedParticleSystem.particleCount;
        
        // Compares against last frame's count, so several particles born in one frame give a
        // single sound.
        if (_currentParticleCount > _lastParticleCount)
        {
            RuntimeManager.PlayOneShot(_seedSpawnSound, transform.position);
        }

        _lastParticleCount = _currentParticleCount;
    }
	private void OnParticleCollision(GameObject other)
	{
        if (other.CompareTag("Player"))
        {
            if(FlowerSeedManager.Instance == null)
                Instantiate(flowerSeedManagerPrefab, PlayerBehaviour.Instance.transform);
            // Offset up to 0.4 horizontally and 0.6 vertically around the manager; this relies on
            // the new manager's Awake having set Instance.
            var seed = Instantiate(prefab,
                FlowerSeedManager.Instance.transform.position + new Vector3(Random.Range(0.4f, -0.4f), Random.Range(0.6f, -0.6f), 0), Quaternion.identity);
            seed.transform.parent = FlowerSeedManager.Instance.transform;
            seed.GetComponent<SpriteRenderer>().sprite = sprites[Random.Range(0, sprites.Length)];
            FlowerSeedManager.Instance.AddSeed(seed);
            return;
        }

        if (other.CompareTag("Ball"))
        {
            RuntimeManager.PlayOneShot(_ballHitSound, other.transform.position);
        }
	}
}
