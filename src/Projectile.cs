using UnityEngine;

/// <summary>
/// Flies along its transform.right once fired. Damage is done by the other scripts on the
/// projectile prefab.
/// </summary>
public class Projectile : MonoBehaviour
{
    [SerializeField] private float speed = 8f;
    [SerializeField] private float lifeTime = 5f;
    [SerializeField] private SpriteRenderer spriteRenderer;

    private bool fired;

    public void FlipXSprite(bool flip)
    {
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
            transform.position += transform.right * speed * Time.deltaTime;
        }
    }
}
