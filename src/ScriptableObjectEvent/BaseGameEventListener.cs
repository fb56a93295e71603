/*
 * Component that subscribes to an event asset while enabled and relays each raised value to
 * UnityEvents, once as the value itself and once as its text.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ScriptableObjectEvent
{
    public class BaseGameEventListener<T, E> : MonoBehaviour, IGameEventListener<T> where E : BaseGameEvent<T>
    {
        public E Event;
        public UnityEvent<T> Response;
        public UnityEvent<string> ToStringResponse;

        [TextArea]
        [Tooltip("What does this object do when the attached event is raised")]
        public string responseDescription = "[What does this object do in response to this event]";

        private void OnEnable()
        {
            // Registration here pairs with unregistration in OnDisable, so a disabled listener
            // receives nothing.
            if (Event != null)
                Event.RegisterListener(this);
        }

        private void OnDisable()
        {
            if (Event != null)
                Event.UnregisterListener(this);
        }

        public void OnEventRaised(T item)
        {
            Response.Invoke(item);
            // Null payloads skip the text event. For value types such as int, a raise of 5 calls
            // Response(5) and then ToStringResponse("5").
            if (item != null)
                ToStringResponse.Invoke(item.ToString());
        }
    }
}
