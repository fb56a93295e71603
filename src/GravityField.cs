/*
 * Pulls Ball objects inside its trigger toward the field's position while inhaling is on, and
 * mirrors that state to the animator's isInhaling flag.
 */
using UnityEngine;

public class GravityField : MonoBehaviour
{
    [SerializeField] private Animator anim;
    [SerializeField] private float gravityStrenght;
    [SerializeField] private bool inhaling;

    private void Start()
    {
        anim.SetBool("isInhaling", false);
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.TryGetComponent<Ball>(out Ball col) && inhaling == true)
        {
            // Balls with zero gravity scale, a kinematic body or a disabled Ball component are not
            // pulled.
            if (col.RBody.gravityScale == 0 || col.RBody.isKinematic || !col.enabled)
            {
                return;
            }
            // The pull grows with distance: a ball 2 units left of the field gains 2 *
            // gravityStrenght x-velocity on every physics step it stays inside.
            col.RBody.velocity += new Vector2(transform.position.x - col.transform.position.x, transform.position.y - col.transform.position.y) * gravityStrenght;
        }
    }

    public void SetInhalingState(bool _inhaling)
    {
        inhaling = _inhaling;
        anim.SetBool("isInhaling", _inhaling);
    }
}
