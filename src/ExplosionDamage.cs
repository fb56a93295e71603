/*
 * Damages enemies around this object after a delay. Explode starts a coroutine that waits
 * startDelay seconds. It then collects colliders within radius on targetMask and decreases the
 * health of those tagged Enemy.
 */
using System.Collections;
using UnityEngine;

public class ExplosionDamage : MonoBehaviour
{
    [Header("Explosion")]
    public int damage = 10;
    [SerializeField] private float radius;
    [SerializeField] private LayerMask targetMask;
    [SerializeField] private float startDelay;

    private void Start()
    {
        var stageController = AbstractStageController.Instance;
    }

    /// <summary>
    /// Performs an explosion.
    /// </summary>
    public void Explode()
    {
        StartCoroutine(ExplosionRoutine());
    }

    /// <summary>
    /// Performs an explosion with delay.
    /// </summary>
    private IEnumerator ExplosionRoutine()
    {
        yield return new WaitForSeconds(startDelay);
        // The buffer holds five results, so each explosion damages at most five colliders even
        // when more overlap the circle.
        var colliders = new Collider2D[5];
        var count = Physics2D.OverlapCircleNonAlloc(this.transform.position, radius, colliders, targetMask);
        for (int i = 0; i < count; i++)
        {
            // Colliders on the mask without the Enemy tag are skipped.
            if (colliders[i].CompareTag("Enemy"))
            {
                colliders[i].GetComponent<Health>().DecreaseHealth(this.damage, false, true);
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        // Shows the damage radius in the Scene view while the object is selected.
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
