/*
 * Plays a coloured particle burst and turns each particle collision into a pooled splat sprite.
 * Callers set currentSplatColor first. PlayHitParticles or PlayDeathParticles then replaces burst
 * 0 with the matching count and plays. OnParticleCollision takes one DropBehaviour per collision
 * point from a lazily built pool, which tints it with the current colour and places it at the hit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

public class ParticleSplatterSpawner : MonoBehaviour
{
    [SerializeField]
    private Sprite[] dropSprites;

    [SerializeField]
    private int hitParticleCount;

    [SerializeField]
    private int deathParticleCount;

    [SerializeField]
    private Transform container;

    private ParticleSystem particle;
    public GameObject splatPrefab;
    public Color currentSplatColor;
    List<ParticleCollisionEvent> collisionEvents = new List<ParticleCollisionEvent>();
    private ParticleSystem.Burst hitBurst;
    private ParticleSystem.Burst deathBurst;

    private ParticleSystem.EmissionModule emission;
    private IObjectPool<DropBehaviour> m_Pool;
    public IObjectPool<DropBehaviour> Pool
    {
        get
        {
            // The pool checks for double release, starts with capacity 50 and keeps at most 100.
            // Splats released beyond that are destroyed through OnDestroyPoolObject.
            if (m_Pool == null)
                m_Pool = new ObjectPool<DropBehaviour>(CreatePooledItem, OnTakeFromPool, OnReturnedToPool, OnDestroyPoolObject, true, 50, 100);
            return m_Pool;
        }
    }
    private DropBehaviour CreatePooledItem()
    {
        // Rotation and sprite are randomised once at creation, and reused splats keep them.
        var go = Instantiate(splatPrefab, Vector3.zero, Quaternion.Euler(0, 0, Random.Range(0f, 360f)), container);
        var particle = go.GetComponent<DropBehaviour>();
        go.GetComponent<SpriteRenderer>().sprite = dropSprites[Random.Range(0, dropSprites.Length)];
        // Assigning through the property gives every splat the same pool instance.
        particle.Pool = Pool;
        return particle;
    }

    private void OnDestroyPoolObject(DropBehaviour obj)
    {
        Destroy(obj.gameObject);
    }

    void OnReturnedToPool(DropBehaviour obj)
    {
        obj.gameObject.SetActive(false);
    }

    void OnTakeFromPool(DropBehaviour obj)
    {
        // Overwrites the colour DropBehaviour captured in Awake. Pool.Get calls this before Init,
        // so Init fades from the current splat colour.
        obj._originColor = currentSplatColor;
        obj.gameObject.SetActive(true);
    }

    void Awake()
    {
        // Bursts are built once from the Inspector counts, so changing those counts later has no
        // effect.
        hitBurst = new ParticleSystem.Burst();
        hitBurst.count = hitParticleCount;
        deathBurst = new ParticleSystem.Burst();
        deathBurst.count = deathParticleCount;
    }

    // Start is called before the first frame update
    void Start()
    {
        // The play methods need this reference, so they only work after Start has run.
        particle = GetComponent<ParticleSystem>();
    }

    public void PlayHitParticles()
    {
        emission = particle.emission;
        emission.SetBurst(0, hitBurst);
        var particleMain = particle.main;
        particleMain.startColor = currentSplatColor;
        particle.Play();
    }
    public void PlayDeathParticles()
    {
        emission = particle.emission;
        emission.SetBurst(0, deathBurst);
        var particleMain = particle.main;
        particleMain.startColor = currentSplatColor;
        particle.Play();
    }

    private static string PlatformTag = "LevelElements/OneWayPlatform";
    void OnParticleCollision(GameObject other)
    {
        // Hits on one-way platforms leave no splat.
        if (other.CompareTag(PlatformTag))
        {
            return;
        }
        ParticlePhysicsExtensions.GetCollisionEvents(particle, other, collisionEvents);
        // Each collision event yields one splat. For example, three contact points on one object
        // spawn three splats.
        int i = 0, numCollisionEvents = collisionEvents.Count;
        while (i < numCollisionEvents)
        {
            var item = Pool.Get();
            item.transform.position = collisionEvents[i].intersection;
            item.Init();
            i++;
        }
    }
}
