/*
 * Hearing sensor built on two ear transforms. Sounds arriving through OnSoundPlayed are scored per
 * ear by distance and facing, then averaged. A positive score is stored as the last perceived
 * position and raised on the hear-sound event with the source, received and raw intensity.
 * PerformSonar runs a path update with the ears at rest and then restores the focus. UpdateBody
 * turns both ears toward the focus, and IsPointVisible accepts a point that either ear has in
 * horizontal range with a clear ray.
 */
using System;
using Calsavia.ProjectLight.Puzzle;
using UnityEngine;
using UnityEngine.Events;

namespace Calsavia.ProjectLight.Enemy.Utilities.TargetDetection
{
    public class HearSoundEvent : UnityEvent<GameObject, float, float>
    {
    }

    public class HearingTargetDetector : BaseTargetDetector, SoundListener
    {
        #region fields
        #region serialized fields
        [SerializeField]
        private Transform m_LeftEar;
        /// <summary>
        /// Starting rotations are captured in OnAwake and restored by UpdateBody when the focus
        /// sits on the detector.
        /// </summary>
        private Quaternion m_RightEarStartingRotation;

        [SerializeField]
        private Transform m_RightEar;
        private Quaternion m_LeftEarStartingRotation;
        #endregion
        #region audio related fields
        [Header("audio related fields")]
        [SerializeField, Range(0f, 1f)]
        private float m_BaseAudioSensitivity = 0.6f;
        [SerializeField, Range(0f, 1f)]
        private float m_SensitivityMaxReduction = 0.5f;
        #endregion
        #endregion

        #region events
        private HearSoundEvent m_HearSoundEvent = new HearSoundEvent();
        #endregion

        #region public methods
        public void AddHearSoundListener(UnityAction<GameObject, float, float> ua)
        {
            m_HearSoundEvent.AddListener(ua);
        }

        public void RemoveHearSoundListener(UnityAction<GameObject, float, float> ua)
        {
            m_HearSoundEvent.RemoveListener(ua);
        }
        #endregion

        protected override void UpdateBody()
        {
            // A zero self offset means the focus is at this position, as after
            // SetFocusPoint(Vector3.zero).
            if (GetFocusPoint(Space.Self) == Vector3.zero)
            {
                m_RightEar.localRotation = m_RightEarStartingRotation;
                m_LeftEar.localRotation = m_LeftEarStartingRotation;
            }
            else
            {
                Vector3 lookAtPoint = GetFocusPoint(Space.World);

                Vector3 header = lookAtPoint - m_RightEar.position;
                // Height is dropped so the ears only turn around the vertical axis.
                header.y = 0;
                m_RightEar.rotation = Quaternion.LookRotation(header);

                header = lookAtPoint - m_LeftEar.position;
                header.y = 0;
                m_LeftEar.rotation = Quaternion.LookRotation(header);
            }
        }

        #region unity methods
        protected override void OnAwake()
        {
            base.OnAwake();

            // Runs from the base Awake, before any Update can call UpdateBody.
            m_LeftEarStartingRotation = m_LeftEar.localRotation;
            m_RightEarStartingRotation = m_RightEar.localRotation;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            // Length 5 and angle 30 are drawing-only values; detection uses MaxRange.
            DrawFrustum(m_LeftEar, Color.red, 5, 30);
            DrawFrustum(m_RightEar, Color.blue, 5, 30);
            HelperFunctions.GizmosDrawCircleSegment(
                    transform,
                    MaxRange,
                    360,
                    16,
                    Color.green);
        }
        private void DrawFrustum(Transform source, Color color, float frustumLength, float maxAngle)
        {
            Vector3 head = source.forward;
            head.y = 0;
            HelperFunctions.GizmosDrawCircleSegment(
                    source.position,
                    head,
                    Vector3.up,
                    frustumLength,
                    maxAngle,
                    16,
                    color);
        }
        #endregion

        public void PerformSonar()
        {
            Space focusSpace = m_FocusPointSpace;
            Vector3 focusPoint = m_FocusPoint;
            // A zero focus resets the ears during the update; restoring it afterwards re-aims them
            // through UpdateBody.
            SetFocusPoint(Vector3.zero);
            UpdateUnObstructedPath();
            SetFocusPoint(focusPoint, focusSpace);
        }

        protected override int PerformUnObstructedPathUpdate()
        {
            // An angle limit of 180 passes everything except a target exactly behind this
            // transform, so range and obstruction decide; both ears' hits add up.
            return PerformUnObstructedPathUpdate(m_LeftEar, 180, MaxRange) + PerformUnObstructedPathUpdate(m_RightEar, 180, MaxRange);
        }

        public void OnSoundPlayed(float rawIntensity, GameObject source)
        {
            float recievedIntensity = CalculateRecievedIntensity(rawIntensity, source.transform.position);

            if (DisplayDebug)
            {
                print("hearingtargetdetector recieved sound event from " + source + " with intensity " + rawIntensity + ", which translates to " + recievedIntensity);
            }

            if (recievedIntensity > 0)
            {
                // Also stamps the perception time through the base setter.
                LastPerceivedPosition = source.transform.position;

                m_HearSoundEvent.Invoke(source, recievedIntensity, rawIntensity);
            }
        }

        private float CalculateRecievedIntensity(float rawIntensity, Vector3 location)
        {
            // One ear at 0.48 and one out of range average to 0.24.
            return (CalculateRecievedIntensity(m_LeftEar, rawIntensity, location) + CalculateRecievedIntensity(m_RightEar, rawIntensity, location)) * 0.5f;
        }

        private float CalculateRecievedIntensity(Transform ear, float rawIntensity, Vector3 source)
        {
            float sqrDist = (source - ear.position).sqrMagnitude;
            // rawIntensity acts as a hearing radius; sounds at or beyond it, or a zero intensity,
            // score 0.
            if (sqrDist < rawIntensity * rawIntensity)
            {
                // Falloff sqrt(1 - d²/r²) times base sensitivity times a facing factor from
                // m_SensitivityMaxReduction behind to 1 ahead: raw 10, ear 6 away facing the
                // source, gives 0.8 × 0.6 × 1 = 0.48, or 0.24 directly behind.
                return Mathf.Sqrt(1 - (sqrDist / (rawIntensity * rawIntensity))) * m_BaseAudioSensitivity * Mathf.Lerp(m_SensitivityMaxReduction, 1, Mathf.Clamp01(1 - Vector3.Angle(ear.forward, source - ear.position) / 180f));
            }
            return 0;
        }

        public override bool IsPointVisible(Vector3 point, params string[] acceptableTags)
        {
            bool visibleLeft = IsPointVisible(m_LeftEar, point, acceptableTags);
            bool visibleRight = IsPointVisible(m_RightEar, point, acceptableTags);

            return visibleLeft || visibleRight;
        }
        private bool IsPointVisible(Transform ear, Vector3 point, params string[] acceptableTags)
        {
            Vector3 delta = point - ear.position;
            delta.y = 0; //ignore height
            bool isInRange = delta.sqrMagnitude < MaxRange * MaxRange;
            // The ray aims at the full 3D point even though the range test ignored height.
            return isInRange && PerformRaycast(ear.position, point, MaxRange, acceptableTags);
        }
    }
}
