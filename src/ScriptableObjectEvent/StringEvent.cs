/*
 * Event asset carrying a string payload, created from the asset menu.
 */
using UnityEngine;

namespace ScriptableObjectEvent
{
    [CreateAssetMenu(fileName = "StringEvent", menuName = "ScriptableObjects/Events/StringEvent", order = 51)]
    public class StringEvent : BaseGameEvent<string> { }
}
