/*
 * Pushes this Rigidbody2D object away from colliders tagged Spikes. Entering one stores a sideways
 * direction and applies a one-off impulse followed by a force, and the force repeats on every
 * physics step while the overlap lasts.
 */
using UnityEngine;

public class SafeItemPlacement : MonoBehaviour
{
    [SerializeField] private float impulseForce = 10f;
    [SerializeField] private float pushForce = 2f;

    private Rigidbody2D rb;
    private Vector2 pushDirection;

    private void Start()
    {
        rb = GetComponent<Rigidbody2D>(); // Inizializza il Rigidbody2D
    }

    private void ImpulsePush(Collider2D collision)
    {
        rb.AddForce((transform.position - collision.transform.position).normalized * impulseForce, ForceMode2D.Impulse);
    }

    private void SmoothPush(Collider2D collision)
    {
        rb.AddForce(pushDirection * pushForce, ForceMode2D.Force);
    }
    private void SetPushDirection(Transform other)
    {
        // If the spike is to the right, the push goes left; otherwise, including equal x, it goes
        // right.
        pushDirection = (other.transform.position.x > transform.position.x) ? Vector2.left : Vector2.right;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Spikes"))
        {
            SetPushDirection(collision.transform);
            ImpulsePush(collision);
            SmoothPush(collision);
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        // Uses the direction stored on entry, so the push keeps one side while overlapping.
        if (collision.gameObject.CompareTag("Spikes"))
            SmoothPush(collision);
    }
}
