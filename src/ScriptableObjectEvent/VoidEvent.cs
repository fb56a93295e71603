/*
 * Event asset without a payload; Raise() sends a new Void to listeners through the typed Raise.
 */
using UnityEngine;

namespace ScriptableObjectEvent
{
    [CreateAssetMenu(fileName = "VoidEvent", menuName = "ScriptableObjects/Events/VoidEvent", order = 51)]
    public class VoidEvent : BaseGameEvent<Void>
    {
        public void Raise()
        {
            this.Raise(new Void());
        }
    }
}
