// Stand-in for UnityEngine.InputSystem (Unity Input System package): actions, maps, assets, PlayerInput; the host fires actions.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Disabled and Waiting, 0 and 1 in the Input System, are absent, so a default phase is 0 and
    /// names no member.
    /// </summary>
    public enum InputActionPhase { Started = 2, Performed, Canceled }

    [Serializable]
    public class InputAction
    {
        object m_Value;
        public InputAction() { }
        public InputAction(string name) { this.name = name; }
        public string name { get; }
        public bool enabled { get; private set; }
        [field: NonSerialized] public event Action<CallbackContext> started, performed, canceled;
        public void Enable() { enabled = true; }
        public void Disable() { enabled = false; m_Value = null; }
        public TValue ReadValue<TValue>() where TValue : struct => enabled ? Convert<TValue>(m_Value) : default;

        // Host-facing: press (started then performed; value defaults to 1), release (canceled), a lone
        // performed with a value, or a value without callbacks. Callbacks fire only while enabled.
        public void Press(object value = null) { m_Value = value ?? 1f; Fire(InputActionPhase.Started); Fire(InputActionPhase.Performed); }
        public void Release() { m_Value = null; Fire(InputActionPhase.Canceled); }
        public void Perform(object value) { m_Value = value; Fire(InputActionPhase.Performed); }
        public void SetValue<TValue>(TValue value) where TValue : struct => m_Value = value;

        void Fire(InputActionPhase p)
        {
            if (!enabled) return;
            var ctx = new CallbackContext(this, p);
            (p == InputActionPhase.Started ? started : p == InputActionPhase.Performed ? performed : canceled)?.Invoke(ctx);
        }

        /// <summary>
        /// A stored value of another type is converted when it is IConvertible and otherwise gives
        /// default; the Input System throws InvalidOperationException when the value type does not
        /// match.
        /// </summary>
        static T Convert<T>(object v) where T : struct
        {
            if (v is T t) return t;
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T))) return (T)System.Convert.ChangeType(v, typeof(T));
            return default;
        }

        public struct CallbackContext
        {
            object m_Value;
            // Host-facing: a context to hand straight to a handler method; the value is read by ReadValue.
            public CallbackContext(InputAction action, InputActionPhase phase, object value = null)
            { this.action = action; this.phase = phase; m_Value = value ?? action?.m_Value; }
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value);
        }
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> m_Actions = new List<InputAction>();
        public InputActionMap(string name = null) { this.name = name; }
        public string name { get; }
        public bool enabled { get; private set; }
        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId) ?? throw new KeyNotFoundException(actionNameOrId);
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Matches names only, ignoring case; the Input System also accepts the action's ID.
            foreach (var a in m_Actions) if (string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)) return a;
            if (throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'");
            return null;
        }
        /// <summary>
        /// Adding to an enabled map enables the new action here; the Input System refuses it with
        /// InvalidOperationException.
        /// </summary>
        public InputAction AddAction(string name) { var a = new InputAction(name); m_Actions.Add(a); if (enabled) a.Enable(); return a; }
        public void Enable() { enabled = true; foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { enabled = false; foreach (var a in m_Actions) a.Disable(); }
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> m_Maps = new List<InputActionMap>();
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            foreach (var m in m_Maps) if (string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase)) return m;
            if (throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}'");
            return null;
        }
        public InputActionMap AddActionMap(string name) { var m = new InputActionMap(name); m_Maps.Add(m); return m; }
        public void Enable() { foreach (var m in m_Maps) m.Enable(); }
        public void Disable() { foreach (var m in m_Maps) m.Disable(); }
    }

    public class InputDevice
    {
        public string description { get; set; }
        public override string ToString() => description;
    }

    public class PlayerInput : MonoBehaviour
    {
        public class ControlsChangedEvent : UnityEvent<PlayerInput> { }
        public ControlsChangedEvent controlsChangedEvent { get; set; } = new ControlsChangedEvent();
        public InputActionAsset actions { get; set; }
        public InputActionMap currentActionMap { get; set; }
        public string currentControlScheme { get; private set; }
        public InputDevice[] devices { get; private set; } = new InputDevice[0];

        // Also the host's way to change scheme or devices: fires controlsChangedEvent on every switch, as the engine does on every device change.
        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            this.devices = devices ?? new InputDevice[0];
            currentControlScheme = controlScheme;
            controlsChangedEvent.Invoke(this);
            // Always true, with no check that the scheme exists or suits the devices; the Input
            // System's returns false then.
            return true;
        }

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            var map = actions?.FindActionMap(mapNameOrId);
            if (map == null) { Debug.LogError($"Cannot find action map '{mapNameOrId}' in actions '{actions}'"); return; }
            currentActionMap?.Disable();
            currentActionMap = map;
            map.Enable();
        }
    }
}
