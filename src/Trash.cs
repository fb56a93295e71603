/*
 * Debris that picks a random sprite on Start. When AddVelocity gets a collider with a Rigidbody2D,
 * it takes on that body's motion plus an upward kick and a random spin. While it moves fast,
 * SwitchSprites cycles its sprites at an interval that shrinks as speed grows, and each new hit
 * replaces the running cycle.
 */
using UnityEngine;

public class Trash : MonoBehaviour
{
    [SerializeField] private Rigidbody2D rb;
    [SerializeField] private SpriteRenderer rbSprite;
    [SerializeField] private Sprite[] sprites;
    [SerializeField] private float upFactor;
    [SerializeField] private float velocityFactor;
    [SerializeField] private float torgue;
    [SerializeField] private float switchThreshold = 1;

    private int spriteIndex;
    private Coroutine switchRoutine;

    private void Start()
    {
        spriteIndex = Random.Range(0, sprites.Length);
        rbSprite.sprite = sprites[spriteIndex];
    }

    public void AddVelocity(Collider2D collider)
    {
        if (collider.TryGetComponent<Rigidbody2D>(out Rigidbody2D colliderRb))
        {
            // Example: collider velocity (4,0), velocityFactor 0.5 and upFactor 0.25 give
            // (2,0)+(0,1)=(2,1).
            rb.velocity = colliderRb.velocity * velocityFactor + (Vector2.up * colliderRb.velocity.magnitude * upFactor);
            rb.AddTorque(Random.Range(-torgue, torgue));
            if (switchRoutine != null) StopCoroutine(switchRoutine);
            switchRoutine = StartCoroutine(SwitchSprites());
        }
    }

    private System.Collections.IEnumerator SwitchSprites()
    {
        // The interval is 1 / speed squared, so speed 2 gives 0.25 s. Cycling stops once the
        // interval exceeds switchThreshold, which with the default of 1 means below speed 1. At
        // rest the division gives infinity, so it stops as well.
        float switchTime = 1f / rb.velocity.sqrMagnitude;
        if(switchThreshold < switchTime) yield break;

        // Post-increment shows the current index first, so the first switch repeats the sprite
        // chosen in Start.
        rbSprite.sprite = sprites[spriteIndex++ % sprites.Length];
        yield return new WaitForSeconds(switchTime);
        // Each step stores its successor's handle so that AddVelocity can stop the live cycle.
        switchRoutine = StartCoroutine(SwitchSprites());
    }
}
