/*
 * Event asset carrying a Vector3 payload, created from the asset menu.
 */
using UnityEngine;

namespace ScriptableObjectEvent
{
    [CreateAssetMenu(fileName = "VectorEvent", menuName = "ScriptableObjects/Events/VectorEvent", order = 51)]
    public class VectorEvent : BaseGameEvent<Vector3> { }
}
