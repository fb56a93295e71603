using System.Collections.Generic;
using UnityEngine;

namespace ScriptableObjectEvent
{
    /// <summary>
    /// Event channel asset: Raise hands the payload to every registered listener.
    /// </summary>
    public abstract class BaseGameEvent<T> : ScriptableObject
    {
        private readonly List<IGameEventListener<T>> eventListeners = new List<IGameEventListener<T>>();

        public void Raise(T item)
        {
            // Backwards, so a listener may unregister itself while it responds.
            for (int i = eventListeners.Count - 1; i >= 0; i--)
            {
                if (i < eventListeners.Count)
                {
                    eventListeners[i].OnEventRaised(item);
                }
            }
        }

        public void RegisterListener(IGameEventListener<T> listener)
        {
            if (!eventListeners.Contains(listener))
            {
                eventListeners.Add(listener);
            }
        }

        public void UnregisterListener(IGameEventListener<T> listener)
        {
            eventListeners.Remove(listener);
        }
    }
}
