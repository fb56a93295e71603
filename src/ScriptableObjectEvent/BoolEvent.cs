/*
 * Event asset carrying a bool payload, created from the asset menu.
 */
using UnityEngine;

namespace ScriptableObjectEvent
{
    [CreateAssetMenu(fileName = "BoolEvent", menuName = "ScriptableObjects/Events/BoolEvent", order = 51)]
    public class BoolEvent : BaseGameEvent<bool> { }
}
