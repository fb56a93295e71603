using UnityEngine;

/// <summary>
/// Flies along its transform.right once fired, or against it when flipped: the callers point right
/// back at their source (the cannon, the player) and flip the sprite. Damage is done by the other
/// scripts on the projectile prefab.
/// </summary>
public class Projectile : MonoBehaviour
{
    [SerializeField] private float speed = 8f;
    [SerializeField] private float lifeTime = 5f;
    [SerializeField] private SpriteRenderer spriteRenderer;

    private bool fired;
    private float direction = 1f;

    public void FlipXSprite(bool flip)
    {
        direction = flip ? -1f : 1f;
        if (spriteRenderer != null)
        {
            spriteRenderer.flipX = flip;
        }
    }

    public void Fire()
    {
        fired = true;
        Destroy(gameObject, lifeTime);
    }

    private void Update()
    {
        if (fired)
        {
            transform.position += transform.right * (direction * speed * Time.deltaTime);
        }
    }
}
