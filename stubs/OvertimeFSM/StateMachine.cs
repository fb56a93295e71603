// Stand-in for Overtime FSM (namespace Overtime.FSM): ScriptableObject states declaring their transitions, run by a StateMachine.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Overtime.FSM
{
    public abstract class State<TOwner, TStateID, TTransition> : ScriptableObject where TOwner : MonoBehaviour
    {
        /// <summary>The id this state asset stands for (serialized; the host sets it).</summary>
        public TStateID ID;
        public TOwner Parent { get; private set; }
        public Transform transform => Parent.transform;

        StateMachine<TOwner, TStateID, TTransition> machine;
        internal readonly Dictionary<TTransition, TStateID> transitions = new Dictionary<TTransition, TStateID>();
        readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal void Bind(StateMachine<TOwner, TStateID, TTransition> m, TOwner owner)
        {
            machine = m; Parent = owner; transitions.Clear(); coroutines.Clear();
            BuildTransitions();
        }

        /// <summary>Declares that transition leads to the state with id; a repeated transition is kept unless replace.</summary>
        protected void AddTransition(TTransition transition, TStateID id, bool replace = false)
        { if (replace || !transitions.ContainsKey(transition)) transitions[transition] = id; }
        protected void MakeTransition(TTransition transition) => machine?.MakeTransition(transition);

        // Coroutines run on the owner; StopAllCoroutines stops only the ones this state started.
        protected Coroutine StartCoroutine(IEnumerator routine) { var c = Parent.StartCoroutine(routine); coroutines.Add(c); return c; }
        protected void StopAllCoroutines() { foreach (var c in coroutines) if (c != null) Parent.StopCoroutine(c); coroutines.Clear(); }

        public virtual void BuildTransitions() { }
        public virtual void Enter() { }
        public virtual void Exit() { }
        public virtual void Update() { }
        public virtual void FixedUpdate() { }
        public virtual void OnTriggerEnter(Collider other) { }
        public virtual void OnTriggerStay(Collider other) { }
        public virtual void OnTriggerExit(Collider other) { }
        public virtual void OnCollisionEnter(Collision collision) { }
        public virtual void OnCollisionStay(Collision collision) { }
        public virtual void OnCollisionExit(Collision collision) { }
    }

    public class StateMachine<TOwner, TStateID, TTransition> where TOwner : MonoBehaviour
    {
        readonly Dictionary<TStateID, State<TOwner, TStateID, TTransition>> states = new Dictionary<TStateID, State<TOwner, TStateID, TTransition>>();
        readonly bool debug;
        public State<TOwner, TStateID, TTransition> CurrentState { get; private set; }

        /// <summary>Binds the states (each keyed by its ID) to owner, builds their transitions and enters initialState.</summary>
        public StateMachine(TOwner owner, ScriptableObject[] states, TStateID initialState, bool debug = false)
        {
            this.debug = debug;
            foreach (var so in states ?? new ScriptableObject[0])
                if (so is State<TOwner, TStateID, TTransition> s) this.states[s.ID] = s;
            foreach (var s in this.states.Values) s.Bind(this, owner);
            if (!this.states.TryGetValue(initialState, out var first)) { Debug.LogWarning($"[FSM] no state {initialState}"); return; }
            CurrentState = first;
            if (debug) Debug.Log($"[FSM] enter {initialState}");
            first.Enter();
        }

        /// <summary>Moves to the state the current state declared for transition; an undeclared one does nothing.</summary>
        public void MakeTransition(TTransition transition)
        {
            var from = CurrentState;
            if (from == null) return;
            if (!from.transitions.TryGetValue(transition, out var id) || !states.TryGetValue(id, out var to))
            {
                if (debug) Debug.Log($"[FSM] {from.ID}: no transition {transition}");
                return;
            }
            if (debug) Debug.Log($"[FSM] {from.ID} --{transition}--> {id}");
            from.Exit();
            CurrentState = to;
            to.Enter();
        }

        public void Update() => CurrentState?.Update();
        public void FixedUpdate() => CurrentState?.FixedUpdate();
        public void OnTriggerEnter(Collider other) => CurrentState?.OnTriggerEnter(other);
        public void OnTriggerStay(Collider other) => CurrentState?.OnTriggerStay(other);
        public void OnTriggerExit(Collider other) => CurrentState?.OnTriggerExit(other);
        public void OnCollisionEnter(Collision collision) => CurrentState?.OnCollisionEnter(collision);
        public void OnCollisionStay(Collision collision) => CurrentState?.OnCollisionStay(collision);
        public void OnCollisionExit(Collision collision) => CurrentState?.OnCollisionExit(collision);
        /// <summary>Stops the machine: no state is current afterwards.</summary>
        public void Destroy() => CurrentState = null;
    }
}
