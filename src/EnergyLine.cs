using UnityEngine;

/// <summary>
/// Damaging energy beam between two points: a stretched sprite with a trigger box that hurts every
/// enemy it touches.
/// </summary>
public class EnergyLine : MonoBehaviour
{
    [SerializeField] protected SpriteRenderer lineSprite;
    [SerializeField] protected BoxCollider2D lineCollider;

    public Ball _ball;

    /// <summary>
    /// Places the line on midPoint, turned along direction and stretched to length.
    /// </summary>
    public void InitLine(Vector2 midPoint, Vector2 direction, float length)
    {
        transform.position = midPoint;
        transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
        lineSprite.size = new Vector2(length, lineSprite.size.y);
        lineCollider.size = new Vector2(length, lineCollider.size.y);
        gameObject.SetActive(true);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Enemy") && collision.TryGetComponent(out Health health))
        {
            health.DecreaseHealth(GetDamage(out bool isCrit), isCrit, true);
            EnemyHit();
        }
    }

    protected virtual int GetDamage(out bool isCrit)
    {
        return _ball.CalculateCritDamage(out isCrit);
    }

    protected virtual void EnemyHit()
    {
    }
}
