/*
 * Look state for the BatBeast built on BaseLookState. Whenever the look target changes, it points
 * every target detector at that target, and it resets their focus on exit. When debug display is
 * on, each frame it draws lines to the look target and along the body's and head's forward
 * directions.
 */
using Calsavia.ProjectLight.Enemy.EntityState;
using UnityEngine;

namespace Calsavia.ProjectLight.Enemy.EntityState {
    public class BatBeastLookState : BaseLookState {

        [SerializeField]
        private string m_LookAngleName;
        [SerializeField]
        private Transform m_Head;

        protected override void OnStateEntered(BaseEntityState previous) {
            base.OnStateEntered(previous);
        }

        protected override void UpdateState() {
            base.UpdateState();
            if(DisplayDebug) {
                Debug.DrawLine(transform.position, LookTarget, Color.magenta);
                Debug.DrawLine(transform.position, transform.position + transform.forward * 3, Color.cyan);
                // The head is optional; its line is not drawn when no head is assigned.
                if(m_Head) {
                    Debug.DrawLine(m_Head.position, m_Head.position + m_Head.forward * 15, Color.green);
                }
            }
        }

        protected override void OnStateExited(BaseEntityState next) {
            base.OnStateExited(next);
            for(int i = 0; i < TargetDetectorCount; i++) {
                // A zero vector in Self space resets each detector's focus.
                GetTargetDetector(i).SetFocusPoint(Vector3.zero, Space.Self);
            }
        }

        protected override void UpdateLookTarget(Entities.AggressiveEntity entity, Vector3 point, float aggression) {
            // The base method runs first so that LookTarget already holds the new point when it is
            // copied to the detectors.
            base.UpdateLookTarget(entity, point, aggression);
            for(int i = 0; i < TargetDetectorCount; i++) {
                GetTargetDetector(i).SetFocusPoint(LookTarget, Space.World);
            }
        }
    }
}
