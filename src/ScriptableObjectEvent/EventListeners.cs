/*
 * Closes the generic listener over each pair of payload and event asset type, because Unity
 * attaches only non-generic MonoBehaviours as components.
 */
using UnityEngine;

namespace ScriptableObjectEvent
{
    public class BoolEventListener : BaseGameEventListener<bool, BoolEvent> { }
    public class FloatEventListener : BaseGameEventListener<float, FloatEvent> { }
    public class GameObjectEventListener : BaseGameEventListener<GameObject, GameObjectEvent> { }
    public class IntEventListener : BaseGameEventListener<int, IntEvent> { }
    public class StringEventListener : BaseGameEventListener<string, StringEvent> { }
    public class TransformEventListener : BaseGameEventListener<Transform, TransformEvent> { }
    public class VectorEventListener : BaseGameEventListener<Vector3, VectorEvent> { }
    /// <summary>
    /// Pairs with VoidEvent for raises that carry no data.
    /// </summary>
    public class VoidEventListener : BaseGameEventListener<Void, VoidEvent> { }
}
