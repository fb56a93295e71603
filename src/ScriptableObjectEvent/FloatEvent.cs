/*
 * Event asset carrying a float payload, created from the asset menu.
 */
using UnityEngine;

namespace ScriptableObjectEvent
{
    [CreateAssetMenu(fileName = "FloatEvent", menuName = "ScriptableObjects/Events/FloatEvent", order = 51)]
    public class FloatEvent : BaseGameEvent<float> { }
}
