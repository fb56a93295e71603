/*
 * Forwards 2D physics contact and trigger callbacks to UnityEvents typed on Collision2D and
 * Collider2D, filtered by the other object's tag. Each of the five callbacks tests ContainsInTags
 * first and then skips the event when no Inspector listener is wired, so both the filter and the
 * count check must pass.
 */
using UnityEngine;
using UnityEngine.Events;

namespace AlvoLio.Tools
{
    [System.Serializable]
    public class CollisionEvent2D : UnityEvent<Collision2D> { }
    [System.Serializable]
    public class TriggerEvent2D : UnityEvent<Collider2D> { }

    /// <summary>
    /// The 2D counterpart of LANRIRIA_CollisionForward. Tags is protected so subclasses can set the
    /// filter.
    /// </summary>
    public class LANRIRIA_CollisionForward2D : MonoBehaviour
    {
        /// <summary>
        /// Compared with string.Equals, so matching is exact and case-sensitive; an empty array
        /// means no events.
        /// </summary>
        [SerializeField] protected string[] Tags;
        [SerializeField] private CollisionEvent2D EnterCollisionEvent;
        [SerializeField] private CollisionEvent2D ExitCollisionEvent;
        [SerializeField] private TriggerEvent2D EnterTriggerEvent;
        [SerializeField] private TriggerEvent2D ExitTriggerEvent;
        [SerializeField] private TriggerEvent2D StayTriggerEvent;


        private void OnTriggerEnter2D(Collider2D other)
        {
                // The tag test runs first, so a collider with an unlisted tag never reaches the
                // listener check. Runtime-only listeners are ignored because only persistent ones
                // are counted.
                if (ContainsInTags(other.tag) && EnterTriggerEvent.GetPersistentEventCount() > 0)
                {
                    EnterTriggerEvent.Invoke(other);
                }
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
                if (ContainsInTags(other.gameObject.tag) && EnterCollisionEvent.GetPersistentEventCount() > 0)
                {
                    EnterCollisionEvent.Invoke(other);
                }
        }

        private void OnTriggerStay2D(Collider2D other)
        {
                // Invoked on each physics step while the collider stays inside the trigger and
                // passes the filter.
                if (ContainsInTags(other.tag) && StayTriggerEvent.GetPersistentEventCount() > 0)
                {
                    StayTriggerEvent.Invoke(other);
                }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
                if (ContainsInTags(other.tag) && ExitTriggerEvent.GetPersistentEventCount() > 0)
                {
                    ExitTriggerEvent.Invoke(other);
                }
        }

        private void OnCollisionExit2D(Collision2D other)
        {
                if (ContainsInTags(other.gameObject.tag) && ExitCollisionEvent.GetPersistentEventCount() > 0)
                {
                    ExitCollisionEvent.Invoke(other);
                }
        }

        /// <summary>
        /// A linear scan that returns on the first match, so duplicate entries are harmless.
        /// </summary>
        private bool ContainsInTags(string tag)
        {
            foreach (string t in this.Tags)
            {
                if (t.Equals(tag))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
