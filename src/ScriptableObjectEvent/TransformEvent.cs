/*
 * Event asset carrying a Transform payload, created from the asset menu.
 */
using UnityEngine;

namespace ScriptableObjectEvent
{
    [CreateAssetMenu(fileName = "TransformEvent", menuName = "ScriptableObjects/Events/TransformEvent", order = 51)]
    public class TransformEvent : BaseGameEvent<Transform> { }
}
