/*
 * Forwards physics contact and trigger callbacks on this object to UnityEvents set up in the
 * Inspector, but only for other objects whose tag appears in Tags. The serializable UnityEvent
 * subclasses give the Inspector a concrete type for each argument type. Each callback checks the
 * tag filter through ContainsInTags first and the event's listener count second, and invokes the
 * event only if both pass.
 */
using UnityEngine;
using UnityEngine.Events;

namespace AlvoLio.Tools
{
    [System.Serializable]
    public class CollisionEvent : UnityEvent<Collision> { }
    [System.Serializable]
    public class TriggerEvent : UnityEvent<Collider> { }

    public class LANRIRIA_CollisionForward : MonoBehaviour
    {
        /// <summary>
        /// Tag names are matched exactly and case-sensitively; an empty array forwards nothing.
        /// </summary>
        [SerializeField] private string[] Tags;
        [SerializeField] private CollisionEvent EnterCollisionEvent;
        [SerializeField] private CollisionEvent ExitCollisionEvent;
        [SerializeField] private TriggerEvent EnterTriggerEvent;
        [SerializeField] private TriggerEvent ExitTriggerEvent;
        [SerializeField] private TriggerEvent StayTriggerEvent;

        private void OnTriggerEnter(Collider other)
        {
            Debug.Log("LANRIRIA_CollisionForward");
            // GetPersistentEventCount counts only listeners set in the Inspector, so listeners
            // added at runtime with AddListener are not called while that count is zero.
            if (ContainsInTags(other.tag) && EnterTriggerEvent.GetPersistentEventCount() > 0)
            {
                EnterTriggerEvent.Invoke(other);
            }
        }

        private void OnCollisionEnter(Collision other)
        {
            // For collisions the tag comes from the other Collision's gameObject, not from a
            // collider.
            if (ContainsInTags(other.gameObject.tag) && EnterCollisionEvent.GetPersistentEventCount() > 0)
            {
                EnterCollisionEvent.Invoke(other);
            }
        }

        private void OnTriggerStay(Collider other)
        {
            if (ContainsInTags(other.tag) && StayTriggerEvent.GetPersistentEventCount() > 0)
            {
                StayTriggerEvent.Invoke(other);
            }

        }

        private void OnTriggerExit(Collider other)
        {
            if (ContainsInTags(other.tag) && ExitTriggerEvent.GetPersistentEventCount() > 0)
            {
                ExitTriggerEvent.Invoke(other);
            }
        }

        private void OnCollisionExit(Collision other)
        {
            if (ContainsInTags(other.gameObject.tag) && ExitCollisionEvent.GetPersistentEventCount() > 0)
            {
                ExitCollisionEvent.Invoke(other);
            }
        }

        private bool ContainsInTags(string tag)
        {
            foreach (string t in this.Tags)
                if (t.Equals(tag))
                    return true;

            return false;
        }
    }
}
