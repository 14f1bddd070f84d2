/*
 * Moves and turns the camera each physics step in one of three modes, picked in FixedUpdate in
 * this priority: an override set by SetOverrideOffset, a sequence driven through
 * UpdateSequencePosition and UpdateSequenceRotation, or following the averaged focus points plus
 * m_Offset. Triggers change the following mode through SetOffset, which can pin the position or
 * look-at to a trigger's transform instead of the player. The component disables itself when it
 * has no focus points, and AddFocusPoint turns it back on. Speed builds up in m_CurrentAcc across
 * steps and resets once the camera reaches its goal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Calsavia.ProjectLight
{
    public class CameraController : MonoBehaviour
    {
        [Header("just a little debug help for jordan")]
        [SerializeField]
        private int m_FrameCount;

        #region Movement and rotation variables
        [Header("Movement and rotation variables")]
        [SerializeField]
        [Range(1f, 100f)]
        private float m_BaseSpeed = 20f;
        [SerializeField]
        [Range(1f, 100f)]
        private float m_AccelerationAmount = 10f;
        [SerializeField]
        [Range(1f, 100f)]
        private float m_RotationSpeed = 2f;
        [SerializeField]
        private bool m_SmoothMovement = false;
        private float m_CurrentAcc;
        #endregion
        #region Offset variables
        [Header("Offset variables")]
        [SerializeField]
        private Vector3 m_Offset = new Vector3(10, 10, 10);
        #endregion

        /// <summary>
        /// Each entry is evaluated every step, so moving focus points are tracked without
        /// registering them again.
        /// </summary>
        private List<Func<Vector3>> m_FocusPoints = new List<Func<Vector3>>();

        private float m_MoveSpeedMulti = 1f;

        private bool m_LookingAtTarget = true;
        private Vector3 m_StaticPosition = Vector3.zero;
        private Vector3 m_StaticLookAt = Vector3.zero;
        private bool m_FollowPlayer = true;
        private bool m_LookAtPlayer = true;

        private bool m_IsSequence = false;
        private CameraSequenceTrigger m_CurrentSequence;

        private bool m_IsOverride = false;
        private Vector3 m_OverridePosition;
        private Vector3 m_OverrideLookAt;

        /// <summary>
        /// Places the camera at the Toolbox player's position plus m_Offset; skipped if Toolbox has
        /// no player.
        /// </summary>
        public void Setup()
        {
            if (Singleton<Toolbox>.Instance.m_Player)
                transform.position = Singleton<Toolbox>.Instance.m_Player.transform.position + m_Offset;
        }

        /// <summary>
        /// Re-enables the component because FixedUpdate disables it whenever the list is empty.
        /// </summary>
        public void AddFocusPoint(Func<Vector3> focus)
        {
            if (!enabled)
                enabled = true;

            m_FocusPoints.Add(focus);
        }

        /// <summary>
        /// List.Remove matches by delegate equality, so pass the same delegate that was added; only
        /// the first match is removed.
        /// </summary>
        public void RemoveFocusPoint(Func<Vector3> focus)
        {
            m_FocusPoints.Remove(focus);
        }

        public void ClearAllFocusPoints()
        {
            m_FocusPoints.Clear();
            enabled = false;
        }


        /// <summary>
        /// Evaluates every focus function and scales HelperFunctions.SUM of the results by one over
        /// the count; FixedUpdate calls it only after checking that the list is not empty.
        /// </summary>
        public Vector3 CalculateTargetPosition()
        {
            return HelperFunctions.SUM(m_FocusPoints.Select(x => x())) * (1.0f / (m_FocusPoints.Count));
        }


        void FixedUpdate()
        {
            if (!m_IsOverride)
            {
                if (!m_IsSequence)
                {
                    if (m_FocusPoints.Count == 0)
                    {
                        this.enabled = false;
                        return;
                    }

                    Vector3 target = CalculateTargetPosition();

                    UpdateCameraPosition(target);

                    UpdateCameraRotation(target);
                }
            }
            else
                OverrideUpdate();
        }

        void Update()
        {
            m_FrameCount = Time.frameCount;
        }


        void OverrideUpdate()
        {
            MoveCamera(m_OverridePosition);
         
            SetCameraRotation(m_OverrideLookAt);
        }


        /// <summary>
        /// Every branch resolves to target when m_LookAtPlayer is set and to m_StaticLookAt
        /// otherwise; distTarget mirrors the position goal used by UpdateCameraPosition.
        /// </summary>
        public void UpdateCameraRotation(Vector3 target)
        {
            Vector3 distTarget = m_FollowPlayer ? target + m_Offset : m_StaticPosition;

            if(Vector3.Distance( transform.position, distTarget ) < 0.1f)
            {
                SetCameraRotation( m_LookAtPlayer ? target : m_StaticLookAt );
            }
            else if( !m_LookingAtTarget && m_LookAtPlayer )
            {
                SetCameraRotation( target );
            }
            else if( !m_LookAtPlayer )
            {
                SetCameraRotation( m_StaticLookAt );
            }
            else
            {
                SetCameraRotation( target );
            }
        }


        /// <summary>
        /// Eases rotation toward the point with t = m_RotationSpeed * fixedDeltaTime, for example 2
        /// * 0.02 = 0.04, covering 4% of the remaining turn per step. Only at an angle of exactly
        /// zero does it snap with LookAt and set m_LookingAtTarget.
        /// </summary>
        private void SetCameraRotation(Vector3 target)
        {
            if (Vector3.Angle(transform.forward, target - transform.position) > 0f)
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(target - transform.position, Vector3.up), m_RotationSpeed * Time.fixedDeltaTime);
            }
            else
            {
                transform.LookAt(target);
                m_LookingAtTarget = true;
            }
        }


        public void UpdateCameraPosition(Vector3 target)
        {
            if (!m_SmoothMovement)
            {
                transform.position = m_FollowPlayer ? target + m_Offset : m_StaticPosition;
            }
            else
            {
                Vector3 distTarget = m_FollowPlayer ? target + m_Offset : m_StaticPosition;

                MoveCamera(distTarget);
            }
        }

        
        /// <summary>
        /// distance is squared, so 0.01 means 0.1 units and 25 means 5 units. With base 20,
        /// acceleration 10 and a 0.02 step, the first step adds 0.2 to m_CurrentAcc and moves 20.2
        /// * 0.02 = 0.404 units. After about 50 steps m_CurrentAcc passes 10; from then on, within
        /// 5 units the multiplier eases toward 0.3, and farther out it eases back toward 1. Within
        /// 0.1 units the camera snaps and the build-up resets.
        /// </summary>
        private void MoveCamera(Vector3 target)
        {
            float distance = (target - transform.position).sqrMagnitude;
            if (distance > 0.01f)
            {

                if (distance < 25f && m_CurrentAcc > m_AccelerationAmount)
                {
                    m_MoveSpeedMulti = Mathf.Lerp(m_MoveSpeedMulti, 0.3f, Time.fixedDeltaTime);
                }
                else
                {
                    if (m_MoveSpeedMulti < 1f)
                    {
                        m_MoveSpeedMulti = Mathf.Lerp(m_MoveSpeedMulti, 1f, Time.fixedDeltaTime);
                    }
                }

                m_CurrentAcc += m_AccelerationAmount * Time.fixedDeltaTime;

                transform.position = Vector3.MoveTowards(transform.position, target, (m_BaseSpeed + m_CurrentAcc) * Time.fixedDeltaTime * m_MoveSpeedMulti);
            }
            else
            {
                m_CurrentAcc = 0;
                transform.position = target;
            }
        }



        public Vector3 Offset
        {
            get { return m_Offset; }
        }


        /// <summary>
        /// Assigns m_LookAtPlayer and m_FollowPlayer inside the if conditions, then stores static
        /// points only for the flags that are turned off. For example, a trigger at (0,0,0) with
        /// offset (10,10,10) and followplayer false pins the camera at (10,10,10) wherever the
        /// player goes.
        /// </summary>
        public void SetOffset(Vector3 newoffset, bool followplayer, bool lookatplayer, Transform offsettransform)
        {
            m_Offset = newoffset;
            m_LookingAtTarget = !lookatplayer;
            if (!(m_LookAtPlayer = lookatplayer))
            {
                m_StaticLookAt = offsettransform.position;
            }
            if (!(m_FollowPlayer = followplayer))
            {
                m_StaticPosition = offsettransform.position + m_Offset;
            }
        }
        public void SetOffset(Vector3 newoffset)
        {
            m_Offset = newoffset;
        }


        /// <summary>
        /// m_IsOverride is private and no member here sets it back to false, so from this call on
        /// FixedUpdate runs only OverrideUpdate.
        /// </summary>
        public void SetOverrideOffset(Vector3 position, Vector3 lookAt)
        {
            m_IsOverride = true;
            m_OverridePosition = position;
            m_OverrideLookAt = lookAt;
        }

        public void SetStandardPosition()
        {
            transform.position = CalculateTargetPosition() + m_Offset;
            transform.LookAt(Singleton<Toolbox>.Instance.m_Player.transform);
        }


        public bool IsSequence
        {
            get { return m_IsSequence; }
            set { m_IsSequence = value; }
        }


        public CameraSequenceTrigger CurrentSequence
        {
            get { return m_CurrentSequence; }
            set { m_CurrentSequence = value; }
        }


        
        /// <summary>
        /// Clears the flag before calling Interrupt; CurrentSequence must already be assigned, and
        /// callers check IsSequence first.
        /// </summary>
        public void InterruptSequenceMovement()
        {
            m_IsSequence = false;
            m_CurrentSequence.Interrupt();
        }


        /// <summary>
        /// Same build-up as MoveCamera but without the speed multiplier; the squared threshold of
        /// 0.1 stops it within about 0.32 units.
        /// </summary>
        public void UpdateSequencePosition(Vector3 target)
        {
            float distance = (target - transform.position).sqrMagnitude;

            if (distance > 0.1f)
            {
                m_CurrentAcc += m_AccelerationAmount * Time.fixedDeltaTime;

                transform.position = Vector3.MoveTowards(transform.position, target, (m_BaseSpeed + m_CurrentAcc) * Time.fixedDeltaTime);
            }
            else
            {
                transform.position = target;
                m_CurrentAcc = 0;
            }
        }


        /// <summary>
        /// target is passed to LookRotation as a forward direction, not a world point, unlike
        /// SetCameraRotation, which subtracts the camera position.
        /// </summary>
        public void UpdateSequenceRotation(Vector3 target)
        {
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(target, Vector3.up), m_RotationSpeed * Time.fixedDeltaTime);
        }
    }
}
