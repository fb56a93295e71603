using UnityEngine;

/// <summary>
/// Used by the Ventilator, it blows away ball??? make it drunk??? idk.
/// </summary>
public class VentilatorBlow : MonoBehaviour
{
    [SerializeField] private float blowStrenght;

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.TryGetComponent<Ball>(out var result))
        {
            // do not affect kinematic balls
            if (result.RBody.gravityScale == 0 || result.RBody.isKinematic || !result.enabled)
            {
                return;
            }

            // Subtracting (fan minus ball) pushes the ball away, more strongly the farther it is
            // from the fan, added every physics step.
            result.RBody.velocity -= new Vector2(transform.position.x - result.transform.position.x, transform.position.y - result.transform.position.y) * blowStrenght;
        }
    }
}
