/*
 * Base component for one enemy state, plus a serializable bool UnityEvent used for wait
 * notifications. Each state sits on its Entity's object and runs UpdateState from Unity's Update
 * only while enabled. Enabling follows a counter of pending requests not to update, so entering,
 * exiting and hard waits nest. A wait ends by an Invoke timer or an explicit StopWait, and
 * listeners learn whether a wait was active. An error is logged when more than one state on an
 * object is enabled.
 */
using UnityEngine;
using Calsavia.ProjectLight.Enemy.Entities;
using System.Linq;
using UnityEngine.Events;
using System;

namespace Calsavia
{
    [Serializable]
    public class BooleanEvent : UnityEvent<bool>{}
}

namespace Calsavia.ProjectLight.Enemy.EntityState
{

    [RequireComponent(typeof(Entity))]
    public abstract class BaseEntityState : MonoBehaviour
    {

        #region private fields
        [Header("debug fields: don't touch!")]
        [SerializeField]
        private int m_ShouldUpdate;
        [SerializeField]
        private bool m_Debug = false;

        private bool m_IsWaiting = false;

        private Entity m_Parent;
        #endregion


        #region abstract methods
        public abstract StateType StateType { get; }

        protected abstract void OnStateEntered(BaseEntityState previous);
        protected abstract void UpdateState();
        protected abstract void OnStateExited(BaseEntityState next);
        protected abstract void OnAwake();
        protected abstract void OnStart();
        #endregion

        #region MonoBehaviour
        private void Awake()
        {
            // Every state starts disabled with the counter at 1, so it runs only after EnterState.
            ShouldUpdate = false;
            m_Parent = GetComponent<Entity>();
            OnAwake();
        }

        private void Start()
        {
            OnStart();
        }

        private void Update()
        {
            UpdateState();
        }

        private void OnEnable()
        {
            // The count includes this state, so more than one means another state on the object
            // was already enabled.
            if(GetComponents<BaseEntityState>().Count(x=>x.enabled) > 1 )
            {
                Debug.LogError("there can never be more than one enabled state at a time");
            }
        }
        #endregion

        BooleanEvent m_OnWaitStop = new BooleanEvent();

        #region public fields
        public bool DisplayDebug { get { return m_Debug; } set { m_Debug = value; } }
        /// <summary>
        /// Setting true removes one request, never going below 0, and re-enables at zero; setting
        /// false disables and adds one. Trace: Awake gives 1, EnterState 0, a hard Wait 1, its
        /// StopHardWait 0, ExitState 1.
        /// </summary>
        public bool ShouldUpdate { get { return m_ShouldUpdate == 0; } private set {
                if (value)
                {
                    m_ShouldUpdate = Mathf.Max(m_ShouldUpdate - 1, 0);
                    if (ShouldUpdate && enabled == false)
                    {
                        enabled = true;
                    }
                }
                else
                {
                    if (enabled)
                    {
                        enabled = false;
                    }
                    ++m_ShouldUpdate;
                }
            }
        }
        public Entity Parent { get { return m_Parent; } }
        public bool IsWaiting { get { return m_IsWaiting; } }
        #endregion

        #region public methods
        public void EnterState(BaseEntityState previous)
        {
            ShouldUpdate = true;
            OnStateEntered(previous);
        }

        public void ExitState(BaseEntityState next)
        {
            // A pending wait is ended first so its listeners, including StopHardWait, restore the
            // counter before the exit adds its own request.
            if(IsWaiting)
            {
                StopWait();
            }
            OnStateExited(next);
            ShouldUpdate = false;
        }

        public void Wait(bool hardWait = true)
        {
            if(m_IsWaiting)
            {
                // Waits do not nest: starting one while already waiting throws.
                throw new System.NotImplementedException("this (probably) must be handled eventually");
            }
            // A hard wait disables updating until StopWait triggers StopHardWait; a soft wait only
            // sets the flag.
            if(hardWait)
            {
                ShouldUpdate = false;
                AddStopWaitListener(StopHardWait);
            }
            m_IsWaiting = true;
        }

        public void Wait(float duration, bool hardWait = true)
        {
            Wait(hardWait);
            // Invoke finds StopWait by name, so renaming that method breaks timed waits.
            Invoke("StopWait", duration);
        }

        public void StopWait()
        {
            // Listeners get true when a wait was active and has now ended, by timer or by an early
            // call; a call with no wait running still notifies them with false.
            bool interrupted = m_IsWaiting;
            if(interrupted)
            {
                CancelInvoke("StopWait");
            }
            m_IsWaiting = false;
            m_OnWaitStop.Invoke(interrupted);
        }

        private void StopHardWait(bool wasInterrupted)
        {
            // Removes itself, so each hard wait re-enables updating once.
            RemoveStopWaitListener(StopHardWait);
            ShouldUpdate = true;
        }

        public void AddStopWaitListener(UnityAction<bool> ua)
        {
            m_OnWaitStop.AddListener(ua);
        }
        public void RemoveStopWaitListener(UnityAction<bool> ua)
        {
            m_OnWaitStop.RemoveListener(ua);
        }
        #endregion

        /// <summary>
        /// Lets a state be tested as a condition; the null comparison goes through Unity's object
        /// equality, so a destroyed component also tests false.
        /// </summary>
        public static implicit operator bool(BaseEntityState exists)
        {
            return exists != null;
        }
    }
}
