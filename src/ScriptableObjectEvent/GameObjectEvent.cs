/*
 * Event asset carrying a GameObject payload, created from the asset menu.
 */
using UnityEngine;

namespace ScriptableObjectEvent
{
    [CreateAssetMenu(fileName = "GameObjectEvent", menuName = "ScriptableObjects/Events/GameObjectEvent", order = 51)]
    public class GameObjectEvent : BaseGameEvent<GameObject> { }
}
