/*
 * Search state for the BatBeast with the same behaviour as BaseSearchState. It has its own private
 * list of positions, its own Enqueue and UpdateNavigationAndDetection, and its own aggravation
 * handler. Its overrides of enter, exit and update do not call the base versions, so only this
 * class's list and handler are used. The flow is the same: seed one point when the state is
 * entered, steer toward the point with the highest aggression, take the next point on arrival, and
 * return to the default state when there are no points left.
 */
using UnityEngine;
using System.Linq;
using Calsavia.ProjectLight.Enemy.Entities;
using Calsavia.ProjectLight.Enemy.EntityState;
using Calsavia.Collections;
using System.Collections.Generic;

namespace Calsavia.ProjectLight.Enemy.EntityState {
    /// <summary>
    /// Unity adds a BatBeast to the GameObject when this component is added, if one is not already
    /// there.
    /// </summary>
    [RequireComponent(typeof(BatBeast))]
    public class BatBeastSearchState : BaseSearchState {

        /// <summary>
        /// This list is separate from the base class's private list and is the only one these
        /// methods read or change.
        /// </summary>
        private List<Pair<float, Vector3>> m_PointsToSearch = new List<Pair<float, Vector3>>();

        /// <summary>
        /// Reads index 0, so the list must not be empty when this is called.
        /// </summary>
        private Vector3 CurrentTarget { get { return m_PointsToSearch[0].second; } }
        private float CurrentTargetAggression { get { return m_PointsToSearch[0].first; } }

        public override StateType StateType {
            get {
                return StateType.SEARCHING;
            }
        }
        
        /// <summary>
        /// Removes any entry at the same position, then inserts the new one before the first entry
        /// whose aggression is not greater. For example, adding 4 to [6, 4, 2] gives [6, 4(new), 4,
        /// 2].
        /// </summary>
        private void Enqueue(float aggression, Vector3 point) {
            var p = m_PointsToSearch.FirstOrDefault(x => x.second == point);
            if(p != null) m_PointsToSearch.Remove(p);

            int i = 0;
            for(; i < m_PointsToSearch.Count && aggression < m_PointsToSearch[i].first; i++);

            m_PointsToSearch.Insert(i, new Pair<float, Vector3>(aggression, point));
        }

        protected override void OnAwake() {
            base.OnAwake();
        }

        protected override void OnStart() {

        }

        /// <summary>
        /// Registers this class's handler, then seeds the list with the highest-aggression point,
        /// or with the last perceived position when that lookup throws.
        /// </summary>
        protected override void OnStateEntered(BaseEntityState previous) {
            Parent.AddOnEntityAggravatedListener(OnEntityAggravated);
            Vector3 highestAggressionPoint = Vector3.zero;
            try {
                highestAggressionPoint = Parent.GetHighestAggressionPoint();
            }
            catch(System.InvalidOperationException) {
                highestAggressionPoint = Parent.GetMostRecentPerceivedPosition();
            }

            Enqueue(Parent.GetAggressionForPoint(highestAggressionPoint), highestAggressionPoint);
            UpdateNavigationAndDetection();
        }

        protected override void OnStateExited(BaseEntityState next) {
            // Removes the same handler that was added on entry, so the event stops filling the
            // list once the state is no longer active.
            Parent.RemoveOnEntityAggravatedListener(OnEntityAggravated);
            for(int i = 0; i < TargetDetectorCount; i++) {
                GetTargetDetector(i).SetFocusPoint(Vector3.zero, Space.Self);
            }
            m_PointsToSearch.Clear();
        }

        protected override void UpdateState() {
            // Compares squared distances; with a stopping distance of 1.5, the agent has arrived
            // below 2.25.
            bool arrivedAtTarget = (CurrentTarget - transform.position).sqrMagnitude < Mathf.Pow(Parent.NavAgent.stoppingDistance, 2);
            if(arrivedAtTarget) {
                m_PointsToSearch.RemoveAt(0);
                print("hasarrived, points left: " + m_PointsToSearch.Count);
                if(!isActiveAndEnabled) return;
                
                try {
                    Vector3 highestAggressionPoint = Parent.GetHighestAggressionPoint();
                    float aggr = Parent.GetAggressionForPoint(highestAggressionPoint);
                    print("has " + aggr + " aggression towards " + highestAggressionPoint + ", position: " + transform.position);
                    Debug.DrawLine(Vector3.zero, highestAggressionPoint + Vector3.up, Color.magenta);
                    // Enqueue moves an existing entry at this point instead of adding a second
                    // one.
                    Enqueue(aggr, highestAggressionPoint);
                }

                catch(System.InvalidOperationException) {
                    // If the parent has no highest-aggression point, the search ends.
                    Parent.EnterState(Parent.DefaultState);
                    return;
                }

                bool foundNewPoint = UpdateNavigationAndDetection();
                if(!foundNewPoint) {
                    Parent.EnterState(Parent.DefaultState);
                    return;
                }
            }
        }

        private void OnEntityAggravated(Calsavia.ProjectLight.Enemy.Entities.AggressiveEntity entity, Vector3 source, float aggressionAdded) {
            // Additions of zero or less are ignored; the amount added, not the total, becomes the
            // priority.
            if(aggressionAdded <= 0) return;
            Enqueue(aggressionAdded, source);
            UpdateNavigationAndDetection();
        }

        private bool UpdateNavigationAndDetection() {
            // Returns false when there is nothing to search; the destination is reset only when it
            // differs.
            if(m_PointsToSearch.Count == 0) return false;

            if(Parent.NavAgent.destination != CurrentTarget) Parent.NavAgent.SetDestination(CurrentTarget);
            
            for(int i = 0; i < TargetDetectorCount; i++) {
                GetTargetDetector(i).SetFocusPoint(CurrentTarget, Space.World);
            }

            return true;
        }
    }
}
