/*
 * Marks hit enemies so they take extra damage for a fixed time. On a hit, a coroutine adds the
 * "chance" stat divided by 100 to the enemy's dmgMultiply. It spawns a marker object above the
 * enemy, waits effectDuration, then subtracts the same amount if the enemy still exists. Setup
 * must run before any hit, because it creates the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyMarkerDoubleDmg : BallChip
{
    [SerializeField] private GameObject markerObject;
    [SerializeField] private float effectDuration = 3f;

    private List<Health> markedEnemies;
    private float _dmgMultiplier;

    public override void Setup() {
        markedEnemies = new List<Health>();

        int v = StatNames.IndexOf("chance");
        if (v >= 0) _dmgMultiplier = StatValues[v] / 100f;
    }

    public override void ActionBind()
    {
        MyBall.EnemyHit += OnEnemyHit;
    }

    public override void ActionUnBind()
    {
        MyBall.EnemyHit -= OnEnemyHit;
    }

    private void OnEnemyHit(Health health)
    {
        // Lets marks stack until the multiplier reaches 2. With a base of 1 and an added 0.5, hits
        // give 1.5, then 2.0, and later hits are skipped.
        if (health.dmgMultiply >= 2f || health.gameObject.name.Contains("FlowerSeedManager")) return;
        StartCoroutine(DoubleDamage(health));
    }

    IEnumerator DoubleDamage(Health enemyHealth)
    {
        markedEnemies.Add(enemyHealth);
        enemyHealth.dmgMultiply += _dmgMultiplier;
        // The marker is parented to the enemy, so it follows the enemy and is destroyed after the
        // same duration as the bonus.
        GameObject tmp = Instantiate(markerObject, enemyHealth.transform.position + Vector3.up, Quaternion.identity, enemyHealth.transform);
        Destroy(tmp, effectDuration);
        yield return new WaitForSeconds(effectDuration);
        markedEnemies.Remove(enemyHealth);
        // A destroyed enemy compares equal to null in Unity, so no subtraction is attempted on it.
        if (enemyHealth != null)
        {
            enemyHealth.dmgMultiply -= _dmgMultiplier;
        }
    }
}
