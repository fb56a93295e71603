/*
 * Event asset carrying an int payload, created from the asset menu.
 */
using UnityEngine;

namespace ScriptableObjectEvent
{
    [CreateAssetMenu(fileName = "IntEvent", menuName = "ScriptableObjects/Events/IntEvent", order = 51)]
    public class IntEvent : BaseGameEvent<int> { }
}
