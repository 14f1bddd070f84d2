/*
 * Sight sensor: every Update it recounts unobstructed targets from the search origin within half
 * the view angle. IsPointVisible checks range from this transform, angle from the origin's forward
 * and a clear ray, and UpdateBody moves nothing.
 */
using UnityEngine;
namespace Calsavia.ProjectLight.Enemy.Utilities.TargetDetection
{
	public class VisualTargetDetector : BaseTargetDetector
	{
		#region serialized fields
		[SerializeField]
		private Transform m_SearchOrigin;
		[SerializeField, Range(0f, 180)]
		private float m_ViewAngle = 180;
		#endregion

		public Transform RaycastOrigin { get { return m_SearchOrigin; } set { m_SearchOrigin = value; } }

		protected override void UpdateBody()
		{
		}

		private void OnDrawGizmosSelected()
		{
			Vector3 origin = m_SearchOrigin.position;
			Vector3 forward = m_SearchOrigin.forward;
			forward.y = 0;

			if (DisplayDebug)
			{
				HelperFunctions.GizmosDrawCircleSegment(
						origin,
						forward,
						Vector3.up,
						MaxRange,
						m_ViewAngle,
						16,
						Color.magenta);
			}
		}

		public override bool IsPointVisible(Vector3 point, params string[] acceptableTags)
		{
			bool unobstructed = false;
			// Half-angle test: a view angle of 180 accepts points under 90 degrees off the
			// origin's forward.
			bool isVisible = (point - transform.position).sqrMagnitude < MaxRange * MaxRange && Vector3.Angle(point - RaycastOrigin.position, RaycastOrigin.forward) < m_ViewAngle / 2;

			if (isVisible)
			{
				// Layer mask -1 hits all layers, not the serialized mask.
				unobstructed = PerformRaycast(RaycastOrigin.position, point, MaxRange, -1, acceptableTags);
			}

			if (DisplayDebug)
			{
				Debug.DrawLine(transform.position, point, isVisible ? unobstructed ? Color.green : Color.cyan : Color.red, 1f);
			}

			return isVisible && unobstructed;
		}

		protected override void OnUpdate()
		{
			// Needs SetTarget before the first Update.
			UpdateUnObstructedPath();
		}

		protected override int PerformUnObstructedPathUpdate()
		{
			return PerformUnObstructedPathUpdate(RaycastOrigin, m_ViewAngle / 2, MaxRange);
		}
	}
}
