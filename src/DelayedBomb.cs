/*
 * Drops a delayed bomb wherever the ball hits a level element. It plays a ticker particle at the
 * ball's position, then waits spawnDelay seconds in a coroutine. After the wait it moves the
 * single shared ExplosionDamage object to that position, calls Explode, and plays the explosion
 * particle and sound. Setup copies the "damage" stat into the explosion before any hit happens.
 */
using System.Collections;
using UnityEngine;

using FMODUnity;

public class DelayedBomb : BallChip
{
    [Header("Effect Settings"), SerializeField]
    private ExplosionDamage explosionDmg;
    [SerializeField]
    private ParticleSystem tickerParticle, explosionParticle;
    [SerializeField]
    private float spawnDelay = 0.3f;
    [SerializeField]
    private int damage = 1;
    [SerializeField]
    private EventReference _miniBombSound;

    public override void ActionBind()
    {
        MyBall.LevelElementHit += OnLevelElementHit;
    }

    public override void ActionUnBind()
    {
        MyBall.LevelElementHit -= OnLevelElementHit;
    }

    private void OnLevelElementHit(Collision2D collision)
    {
        // The ball's current position is used rather than the collision contact point.
        Vector3 hitPoint = transform.position;
        SpawnTicker(hitPoint);
    }

    ///<summary>
    ///creates bomb after delay
    ///</summary>
    private void SpawnTicker(Vector3 position)
    {
        tickerParticle.transform.position = position;
        tickerParticle.Play();
        // Each hit starts its own coroutine. Hits inside the delay share the same explosion
        // object, and each one moves it to its own position when its delay ends.
        StartCoroutine(SpawnDelayedBomb(position));
    }

    private IEnumerator SpawnDelayedBomb(Vector3 position)
    {
        yield return new WaitForSeconds(spawnDelay);
        //spawn mini bomb
        explosionDmg.transform.transform.position = position;
        explosionDmg.Explode();
        explosionParticle.Play();
        PlayExplosionSound(explosionDmg.gameObject);
    }

    public override void Setup()
    {
        int v = StatNames.IndexOf("damage");
        if (v >= 0) damage = StatValues[v];
        // Copied once here, so the explosion keeps this damage for every bomb until Setup runs
        // again.
        explosionDmg.damage = damage;
    }

    private void PlayExplosionSound(GameObject gameobject)
    {
        if (_miniBombSound.IsNull) return;
        RuntimeManager.PlayOneShotAttached(_miniBombSound, gameobject);
    }
}
