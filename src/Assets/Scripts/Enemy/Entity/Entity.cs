using Calsavia.Collections;
using Calsavia.ProjectLight.Enemy.EntityState;
using Calsavia.ProjectLight.Puzzle;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

namespace Calsavia.ProjectLight.Enemy.Entities
{
    /// <summary>
    /// Concrete, serializable subclass so StateFloatPair arrays can be edited in the inspector.
    /// </summary>
    [Serializable]
    public class StateFloatPair : Pair<StateType, float>
    {
        public StateFloatPair(StateType type, float f) : base(type, f) { }
    }

    public class EntityStateEvent : UnityEvent<Entity, BaseEntityState> { }

    /// <summary>
    /// Unity messages are private here and forwarded to the virtual On* hooks, which subclasses
    /// override instead.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public abstract class Entity : MonoBehaviour
    {
        #region variables

        [Header("should debug information be displayed?")]
        [SerializeField] private bool m_DisplayDebug = false;

        [Header("debug fields (don't touch!)")]
        [SerializeField] private BaseEntityState m_CurrentState;
        private Rigidbody m_Body;

        [Header("statespecific movementspeed variables")]
        [SerializeField] private StateFloatPair[] m_MovementSpeeds;

        private Dictionary<StateType, BaseEntityState> m_States;

        private PuzzleManager m_Parent = null;
        private NavMeshAgent m_NavAgent;

        [Header("state fields")]
        [SerializeField] private StateType m_DefaultState = StateType.IDLE;
        private UnityEvent<Entity, BaseEntityState> m_OnStateEntered = new EntityStateEvent();
        private UnityEvent<Entity, BaseEntityState> m_OnStateExited = new EntityStateEvent();

        #endregion

        #region public methods

        public PuzzleManager Parent
        {
            get
            {
                // Unity's bool conversion treats a destroyed component as false, so the lookup is
                // repeated then. If none exists, every get searches again.
                return m_Parent ? m_Parent : m_Parent = GetComponentInParent<PuzzleManager>(); //the conditional operator inside the 'if' is usefull for safekeeping. However, if the left side is false, that means the value has not been set yet
            }
        }

        public NavMeshAgent NavAgent
        {
            get
            {
                return m_NavAgent ? m_NavAgent : m_NavAgent = GetComponent<NavMeshAgent>(); //the conditional operator inside the 'if' is usefull for safekeeping. However, if the left side is false, that means the value has not been set yet
            }
        }

        public bool DisplayDebug
        {
            get { return m_DisplayDebug; }
            set { m_DisplayDebug = value; }
        }

        /// <summary>
        /// Player object.
        /// </summary>
        public GameObject Player
        {
            get { return Singleton<Toolbox>.Instance.m_Player; }
        }

        public Rigidbody Body
        {
            get { return m_Body; }
        }

        public BaseEntityState CurrentState
        {
            get { return m_CurrentState; }
        }

        public StateType CurrentStateType
        {
            get
            {
                try
                {
                    return m_CurrentState.StateType;
                }
                catch (NullReferenceException e)
                {
                    // NO_STATE is returned before Start has entered the default state.
                    if (m_CurrentState == null) return StateType.NO_STATE;
                    else throw e;
                }
            }
        }

        public StateType DefaultState { get { return m_DefaultState; } }

        public void AddStateEnteredListener(UnityAction<Entity, BaseEntityState> ua) { m_OnStateEntered.AddListener(ua); }
        public void RemoveStateEnteredListener(UnityAction<Entity, BaseEntityState> ua) { m_OnStateEntered.RemoveListener(ua); }

        public void AddStateExitedListener(UnityAction<Entity, BaseEntityState> ua) { m_OnStateExited.AddListener(ua); }
        public void RemoveStateExitedListener(UnityAction<Entity, BaseEntityState> ua) { m_OnStateExited.RemoveListener(ua); }

        /// <summary>
        /// Throws KeyNotFoundException if the entity has no state component of that type. Returns
        /// null if T does not match.
        /// </summary>
        public T GetState<T>(StateType type) where T : BaseEntityState { return m_States[type] as T; }

        public void EnterState(StateType type) { EnterState(m_States[type]); }

        #endregion

        #region overridable methods

        /// <summary>
        /// Override to change the updating methods for this entity. This method is called on Awake block on MonoBehaviour
        /// </summary>
        protected virtual void OnAwake() { }

        /// <summary>
        /// Override to change the updating methods for this entity. This method is called on Start block on MonoBehaviour
        /// </summary>
        protected virtual void OnStart() { }

        /// <summary>
        /// Override to change the updating methods for this entity. This method is called on Update block on MonoBehaviour
        /// </summary>
        protected virtual void OnUpdate() { }

        /// <summary>
        /// Override to change the updating methods for this entity. This method is called on FixedUpdate block on MonoBehaviour
        /// </summary>
        protected virtual void OnFixedUpdate() { }

        /// <summary>
        /// Override to change the updating methods for this entity. This method is called on LateUpdate block on MonoBehaviour
        /// </summary>
        protected virtual void OnLateUpdate() { }

        /// <summary>
        /// Override to change the updating methods for this entity. This method is called on OnDestroy block on MonoBehaviour
        /// </summary>
        protected virtual void OnOnDestroy() { }

        /// <summary>
        /// Override to change the updating methods for this entity. This method is called on OnDrawGizmos block on MonoBehaviour
        /// </summary>
        protected virtual void OnOnDrawGizmos() { }

        /// <summary>
        /// Override to change the updating methods for this entity. This method is called on OnDrawGizmosSelected block on MonoBehaviour
        /// </summary>
        protected virtual void OnOnDrawGizmosSelected() { }

        #endregion

        #region private methods

        /// <summary>
        /// A null or destroyed state falls back to the default. The old state exits and exited
        /// listeners run before the switch, then entered listeners get the previous state. Speed is
        /// updated last so it uses the new state.
        /// </summary>
        private void EnterState(BaseEntityState newState)
        {
            if (!newState)
            {
                newState = m_States[DefaultState];
                if (!newState) 
                    throw new ArgumentNullException("Default state cannot be null");
            }

            if (m_CurrentState)
            {
                m_CurrentState.ExitState(newState);
                m_OnStateExited.Invoke(this, newState);
            }

            BaseEntityState previous = m_CurrentState;
            m_CurrentState = newState;

            if (DisplayDebug) print(name + " entered state " + m_CurrentState.StateType + ", previous was " + (previous ? "" + previous.StateType : "null") + "(frame is " + Time.frameCount + ")");

            m_CurrentState.EnterState(previous);
            m_OnStateEntered.Invoke(this, previous);

            UpdateMovementSpeed();
        }

        private void Awake()
        {
            m_CurrentState = null;
            m_Body = GetComponent<Rigidbody>();

            //set up external modularity of states
            m_States = new Dictionary<StateType, BaseEntityState>();

            // Only one state component per StateType is allowed; a duplicate makes Add throw
            // ArgumentException.
            foreach (BaseEntityState state in GetComponents<BaseEntityState>())
            {
                m_States.Add(state.StateType, state);
            }

            // Runs after m_States is filled, so subclass OnAwake can look states up.
            OnAwake();
        }

        private void Start()
        {
            // OnStart runs first so detectors have their target and listeners are registered
            // before the first state is entered.
            OnStart();
            EnterState(DefaultState);
        }

        private void Update() { OnUpdate(); }

        private void FixedUpdate() { OnFixedUpdate(); }

        private void LateUpdate() { OnLateUpdate(); }

        private void OnDestroy() { OnOnDestroy(); }

        private void OnDrawGizmos() { OnOnDrawGizmos(); }

        private void OnDrawGizmosSelected() { OnOnDrawGizmosSelected(); }

        /// <summary>
        /// Changes the movement speed on agent, depending on what state the entity is in
        /// </summary>
        protected virtual void UpdateMovementSpeed()
        {
            // With no pair for the current state, the agent keeps its previous speed.
            var pair = m_MovementSpeeds.FirstOrDefault(x => x.first == CurrentStateType);
            if (pair != null) NavAgent.speed = pair.second;
        }

        #endregion
    }
}
