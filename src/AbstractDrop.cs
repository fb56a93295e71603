using UnityEngine;

/// <summary>
/// A pickup lying on the stage. The player collects it by touching it, or DropManager collects it
/// by force at the end of a stage.
/// </summary>
public abstract class AbstractDrop : MonoBehaviour
{
    [SerializeField] protected int value = 1;
    private bool collected;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            ForceCollect();
        }
    }

    public void ForceCollect()
    {
        if (collected)
        {
            return;
        }
        collected = true;
        Collect();
        // The pickup may sit on a child of the thrown body, so the whole drop is removed.
        Rigidbody2D body = GetComponentInParent<Rigidbody2D>();
        Destroy(body != null ? body.gameObject : gameObject);
    }

    protected abstract void Collect();
}
