/*
 * Tracks an enemy's alertness, kept in [0, 1], and a map of aggression points keyed by world
 * position, and picks its state from that alertness. Aggression comes in through AggravateEntity,
 * called from detector update listeners registered in OnStart and from subclasses. Each call adds
 * to the point's value and to alertness. Every FixedUpdate decays alertness, at a per-state rate
 * when one is configured, and decays each point's aggression, removing points that drop below zero
 * and raising the zeroed event. Update compares alertness with the value LateUpdate recorded and,
 * on any change, re-selects the state.
 */
using Calsavia.Collections;
using Calsavia.ProjectLight.Enemy.EntityState;
using Calsavia.ProjectLight.Enemy.Utilities.TargetDetection;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Calsavia.ProjectLight.Enemy.Entities
{
    /// <summary>
    /// Subclasses still supply their detectors through the abstract members below, which
    /// SetSensesEnabled, OnStart and GetMostRecentPerceivedPosition walk by index.
    /// </summary>
    [RequireComponent(typeof(BaseTargetDetector))]
    public abstract class AggressiveEntity : Entity
    {
        #region variables

        [Header("alertness (don't touch! debug field)")]
        [SerializeField] [Range(0, 1)] private float m_Alertness = 0f;
        /// <summary>
        /// Per-state overrides of the alertness decay rate; OnFixedUpdate uses the first entry
        /// matching the current state, else m_AlertnessDecline.
        /// </summary>
        [SerializeField] private StateFloatPair[] m_AlertnessDeclines;
        /// <summary>
        /// Sampled in LateUpdate so the next Update can detect any change made during the frame,
        /// whether from fixed steps, listeners or aggravation.
        /// </summary>
        private float m_AlertnessLastFrame = 0f;

        [Header("alertness and aggression related fields")]
        [SerializeField] [Range(0, 1)] private float m_AlertnessDecline = 0.003f; //[Range(0, 1)] var represents alertness units removed per second
        [SerializeField] [Range(0, 1)] private float m_AggressionDecline = 0.003f; //[Range(0, 1)] var represents amount of 'aggression points' removed per second. should be equal to or less than decline
        [SerializeField] [Range(0, 1)] private float m_AggressionIncrease = 0.003f; //[Range(0, 1)] var represents amount of 'aggression points' added per second, when target has a clear path
        /// <summary>
        /// Keys are exact Vector3 values already lifted by AggravateEntity, so lookups must use
        /// keys taken from GetAllAggressionPoints.
        /// </summary>
        private Dictionary<Vector3, float> m_AggressionTargets = new Dictionary<Vector3, float>();

        private AggressionEvent m_OnEntityAggravated = new AggressionEvent();
        private AggressiveEntityVectorEvent m_OnPointAggressionZeroed = new AggressiveEntityVectorEvent();

        #endregion

        #region abstracts

        public abstract float MaxAttackrange { get; }

        public abstract BaseTargetDetector PrimaryTargetDetector { get; }
        /// <summary>
        /// Detector indices run from 0 to TargetDectorCount - 1, and GetTargetDetector must return
        /// a detector for each of them.
        /// </summary>
        public abstract int TargetDectorCount { get; }

        public abstract BaseTargetDetector GetTargetDetector(int index);

        #endregion

        #region public methods

        /// <summary>
        /// If a detector is still null, for example before the subclass assigns it in Awake, this
        /// retries slightly more than one frame later and stops the loop. Any other null reference
        /// error is logged and rethrown.
        /// </summary>
        public void SetSensesEnabled(bool enabled)
        {
            if (DisplayDebug) print("(" + name + ") setsensesenabled " + enabled);
            for (int i = 0; i < TargetDectorCount; i++)
            {
                try
                {
                    GetTargetDetector(i).enabled = enabled;
                }
                catch (NullReferenceException e)
                {
                    if (GetTargetDetector(i) == null)
                    {
                        if (DisplayDebug) print("seems like setsensesenabled happened before awake...");
                        // Invoke takes method names as strings, so renaming EnableSenses or
                        // DisableSenses silently stops this retry.
                        Invoke(enabled ? "EnableSenses" : "DisableSenses", Time.deltaTime * 1.1f);
                        break;
                    }
                    Debug.LogError("shit errors");
                    throw e;
                }
            }
        }
        public void DisableSenses() { SetSensesEnabled(false); }
        public void EnableSenses() { SetSensesEnabled(true); }

        /// <summary>
        /// The setter clamps, so 0.9 + 0.3 stores 1 and going below zero stores 0; OnUpdate relies
        /// on this value changing to trigger state re-evaluation.
        /// </summary>
        public float Alertness
        {
            get { return m_Alertness; }
            private set
            {
                if ((value = Mathf.Clamp01(value)) != m_Alertness)
                {
                    float diff = value - m_Alertness;
                    m_Alertness = value;
                }
            }
        }

        public void AddOnEntityAggravatedListener(UnityEngine.Events.UnityAction<AggressiveEntity, Vector3, float> ua) { m_OnEntityAggravated.AddListener(ua); }
        public void RemoveOnEntityAggravatedListener(UnityEngine.Events.UnityAction<AggressiveEntity, Vector3, float> ua) { m_OnEntityAggravated.RemoveListener(ua); }

        public void AddOnPointAggressionZeroedListener(UnityEngine.Events.UnityAction<AggressiveEntity, Vector3> ua) { m_OnPointAggressionZeroed.AddListener(ua); }
        public void RemoveOnPointAggressionZeroedListener(UnityEngine.Events.UnityAction<AggressiveEntity, Vector3> ua) { m_OnPointAggressionZeroed.RemoveListener(ua); }

        /// <summary>
        /// Returns the last perceived position of the detector with the newest timestamp; ties keep
        /// the lower index, and a single detector means index 0.
        /// </summary>
        public Vector3 GetMostRecentPerceivedPosition()
        {
            int highestIndex = 0; //basic find-highest algorithm
            for (int i = 1; i < TargetDectorCount; i++)
                if (GetTargetDetector(i).LastPerceivedPositionTimeStamp > GetTargetDetector(highestIndex).LastPerceivedPositionTimeStamp) highestIndex = i;

            return GetTargetDetector(highestIndex).LastPerceivedPosition;
        }

        /// <summary>
        /// Aggravate this AggressiveEntity. Location param can be (for instance) the location of an expolsion, sound, or player. 
        /// The higher param aggression, the more aggressive the response will be, and the higher the alertness will be.
        /// </summary>
        /// <param name="origin">The origin of the aggravating event. Can be an explosion, sound, player, or any other location.</param>
        /// <param name="aggression">Affects the speed and certainty of the state transition. Should be between 0 and 1.</param>
        public void AggravateEntity(Vector3 origin, float aggression)
        {
            // The stored key differs from the argument, e.g. origin (1, 0, 1) is stored as (1,
            // 0.2, 1).
            origin += Vector3.up * 0.2f;
            // Repeated aggravation at the exact same point accumulates, e.g. 0.3 then 0.2 gives
            // 0.5; points differing by any float amount stay separate.
            if (m_AggressionTargets.ContainsKey(origin))
                m_AggressionTargets[origin] += aggression;
            else
                m_AggressionTargets.Add(origin, aggression);

            // Alertness receives the same amount but is clamped, while the point's aggression is
            // not.
            Alertness += aggression;

            m_OnEntityAggravated.Invoke(this, origin, aggression);
        }

        /// <summary>
        /// Immediately changes the alertness to targetAlertness
        /// </summary>
        public void ForceRelaxEntity(float targetAlertness)
        {
            print("DIF FORCE-RELAX");
            Alertness = targetAlertness;
        }

        /// <summary>
        /// Linear scan seeded with the first key, so ties keep the earlier entry; needs at least
        /// one point, as First throws InvalidOperationException on an empty dictionary.
        /// </summary>
        public Vector3 GetHighestAggressionPoint()
        {
            Vector3 highest = m_AggressionTargets.Keys.First();
            foreach (var item in m_AggressionTargets)
            {
                if (item.Value > m_AggressionTargets[highest])
                    highest = item.Key;
            }
            return highest;
        }

        public IEnumerable<Vector3> GetAllAggressionPoints()
        {
            return m_AggressionTargets.Select(x => x.Key);
        }

        /// <summary>
        /// Gets the aggression value for the given point. If the point is not found, 0f is returned.
        /// The point has to be exact, GetAllAggressionPoints will return all exact floating point values used for aggression points
        /// </summary>
        public float GetAggressionForPoint(Vector3 point)
        {
            // A missing key surfaces as KeyNotFoundException, which is mapped to 0.
            try
            {
                return m_AggressionTargets[point];
            }
            catch (KeyNotFoundException)
            {
                return 0f;
            }
        }

        #endregion

        #region overrides

        protected override void OnOnDrawGizmosSelected()
        {
            foreach (var item in m_AggressionTargets)
            {
                // Line opacity equals the point's aggression, so weak points draw almost
                // invisible.
                Gizmos.color = new Color(0, 0, 0, item.Value);
                Gizmos.DrawLine(transform.position, item.Key);
            }
        }

        protected override void OnAwake()
        {
            base.OnAwake();
        }

        /// <summary>
        /// Points every detector at the player and routes its updates into
        /// AddAggressionForUnObstructedPath; a null detector logs an error and the exception is
        /// rethrown.
        /// </summary>
        protected override void OnStart()
        {
            for (int i = 0; i < TargetDectorCount; i++)
            {
                BaseTargetDetector detector = GetTargetDetector(i);
                try
                {
                    detector.SetTarget(Player);
                    detector.AddUpdateListener(AddAggressionForUnObstructedPath);
                }
                catch (NullReferenceException e)
                {
                    if (detector == null) Debug.LogError("set that damn target detector");
                    throw e;
                }
            }
        }

        protected override void OnUpdate()
        {
            // Exact float comparison: any change, even a tiny fixed-step decay, re-runs state
            // selection this frame.
            if (Alertness != m_AlertnessLastFrame)
            {
                //alertness has changed since last frame (read: something has aggravated this entity, or it has calmed down)
                EnterStateDependingOnAlertness();
            }
        }

        protected override void OnFixedUpdate()
        {
            // Rates are per second and are scaled by Time.fixedDeltaTime below; e.g. 0.003 at a
            // 0.02 s step removes 0.00006 per step.
            float alertnessDecline = m_AlertnessDecline;

            // FirstOrDefault yields null when no entry matches the current state, which keeps the
            // default rate.
            var pair = m_AlertnessDeclines.FirstOrDefault(x => x.first == CurrentStateType);
            if (pair != null) alertnessDecline = pair.second;

            //removes alertness and aggression
            Alertness -= Time.fixedDeltaTime * alertnessDecline;
            UpdateAggressionValues(Time.fixedDeltaTime);

            foreach (var item in m_AggressionTargets)
            {
                Debug.DrawLine(transform.position, item.Key, new Color(0, 0, 0, item.Value));
            }
        }

        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();
            // Recorded after Update so that the next frame's Update compares against this frame's
            // final value.
            m_AlertnessLastFrame = Alertness;
        }

        /// <summary>
        /// Tries state components whose threshold is at or below alertness, highest first, and
        /// enters the first legal one. It returns early on reaching the current state, so lower
        /// states are never picked over it. Example: alertness 0.6 with thresholds 0, 0.5 and 0.8
        /// tries 0.5, then 0.
        /// </summary>
        public void EnterStateDependingOnAlertness()
        {
            AggressiveEntityState stateNow = CurrentState as AggressiveEntityState;
            foreach (AggressiveEntityState state in GetComponents<AggressiveEntityState>()
                .Where(x => x.AlertnessTreshold <= Alertness)
                .OrderByDescending(x => x.AlertnessTreshold))
            {
                if (state == CurrentState) return;
                if (IsStateTransitionLegal(CurrentState, state))
                {
                    EnterState(state.StateType); return;
                }
            }

            // When no candidate was entered and alertness fell under the current state's own
            // threshold, the entity falls back to its default state.
            if (stateNow != null && Alertness < stateNow.AlertnessTreshold)
            {
                if (DisplayDebug) print("enter default state, alertness: " + Alertness + ", treshold: " + stateNow.AlertnessTreshold);
                EnterState(DefaultState);
            }
        }

        /// <summary>
        /// Example: the player is 5 units away, MaxRange is 20, every hit succeeds and
        /// m_AggressionIncrease is 0.003. That gives nearness 0.75 and adds 0.00225 at the last
        /// perceived position on each detector update.
        /// </summary>
        public void AddAggressionForUnObstructedPath(BaseTargetDetector detector)
        {
            if (detector.HasClearPath)
            {
                // Clamp01 makes the nearness factor 0 when the player is at or beyond MaxRange.
                float nearnessAggressionModifier = Mathf.Clamp01(1 - (Player.transform.position - transform.position).magnitude / detector.MaxRange);
                float sightModifier = detector.LastSuccessfulHits / detector.MaxAvailableHits;
                float totalModifier = nearnessAggressionModifier * sightModifier;

                float aggression = totalModifier * m_AggressionIncrease;
                AggravateEntity(detector.LastPerceivedPosition, aggression);
            }
        }

        /// <summary>
        /// Both sides must agree: the current state may veto exiting and the target may veto
        /// entering. A side that is not an AggressiveEntityState, null included, imposes no
        /// restriction.
        /// </summary>
        protected virtual bool IsStateTransitionLegal(BaseEntityState fromState, BaseEntityState toState)
        {
            AggressiveEntityState aToState = toState as AggressiveEntityState;
            AggressiveEntityState aFromState = fromState as AggressiveEntityState;

            bool areSelfTransitionsLegal = aFromState == null || aFromState.CanExitState(toState);
            bool areOtherTransitionsLegal = aToState == null || aToState.CanEnterState(fromState);
            return areSelfTransitionsLegal && areOtherTransitionsLegal;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Keys are copied to an array because the loop writes to the dictionary, and removals wait
        /// for a second pass. Only values below zero are removed, so exactly zero survives one more
        /// step.
        /// </summary>
        private void UpdateAggressionValues(float deltaTime)
        {
            List<Vector3> removalRequests = new List<Vector3>();
            Vector3[] aggressionTargets = m_AggressionTargets.Keys.ToArray();

            foreach (Vector3 key in aggressionTargets)
            {
                float aggression = m_AggressionTargets[key];
                aggression -= deltaTime * m_AggressionDecline;
                if (aggression < 0) removalRequests.Add(key);
                else m_AggressionTargets[key] = aggression;
            }

            foreach (var item in removalRequests)
            {
                m_AggressionTargets.Remove(item);
                // Listeners are notified after the point is already gone from the dictionary.
                m_OnPointAggressionZeroed.Invoke(this, item);
            }
        }

        /// <summary>
        /// Removes points within the NavAgent radius or visible to the detector, except those
        /// horizontally on the player's position. Each removed point's aggression is also
        /// subtracted from alertness.
        /// </summary>
        private void DiscardVisibleAggressionPoints(BaseTargetDetector detector)
        {
            List<Vector3> aggressionPointsToZero = new List<Vector3>();

            foreach (Vector3 target in m_AggressionTargets.Keys)
            {
                if ((transform.position - target).sqrMagnitude < Mathf.Pow(NavAgent.radius, 2) || detector.IsPointVisible(target, new string[] { Player.tag }))
                {
                    //near enough to target, it is certainly zero now
                    //target can be equal to player position, these should not be zeroed
                    if (!Mathf.Approximately(Vector3.Scale(target - Player.transform.position, new Vector3(1, 0, 1)).sqrMagnitude, 0))
                    {
                        //the player is not directly on the aggression point, should be zeroed
                        aggressionPointsToZero.Add(target);
                    }
                }
            }

            foreach (var toZero in aggressionPointsToZero)
            {
                Debug.DrawLine(transform.position, toZero, Color.red, 0.5f);

                // The stored aggression must be read before Remove, since the key is gone
                // afterwards.
                Alertness -= m_AggressionTargets[toZero];
                m_AggressionTargets.Remove(toZero);

                m_OnPointAggressionZeroed.Invoke(this, toZero);
            }
        }
        #endregion
    }
}
