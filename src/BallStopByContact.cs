/*
 * Zeroes the Rigidbody2D velocity of a collider with the target tag as soon as it enters this
 * trigger. The inherited repeating Perform step does nothing here.
 */
using UnityEngine;

public class BallStopByContact : PerformByContact
{
    protected override void Perform(Collider2D collision)
    {

    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag.Equals(targetTag))
        {
            collision.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.tag.Equals(targetTag)) { }
    }
}
