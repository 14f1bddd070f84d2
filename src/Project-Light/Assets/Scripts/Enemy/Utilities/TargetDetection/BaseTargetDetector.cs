/*
 * Base for enemy sensors that check whether a target can be reached along unobstructed rays and
 * that track a focus point. SetTarget chooses the ray targets. A subclass calls
 * UpdateUnObstructedPath about once per frame to count visible targets; any hit stores the
 * target's position as last perceived, and update listeners are told. The focus point keeps the
 * space it was set in and is converted on read, and Update re-runs UpdateBody for a world-space
 * focus whenever the position recorded in LateUpdate has changed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Calsavia.ProjectLight.Enemy.Entities;
namespace Calsavia.ProjectLight.Enemy.Utilities.TargetDetection
{
	public class TargetDetectorEvent : UnityEvent<BaseTargetDetector>
	{
	}

	[RequireComponent(typeof(AggressiveEntity))]
	public abstract class BaseTargetDetector : MonoBehaviour
	{
		#region static fields
		/// <summary>
		/// Static, so counted across every detector; the first raycast of a new frame resets them.
		/// </summary>
		private static int RAYCAST_COUNTER = 0;
		private static int RAYCAST_COUNTER_FRAME;

		private static int RAYCAST_TRANSFORM_COUNTER = 0;
		private static int RAYCAST_TRANSFORM_COUNTER_FRAME;
		#endregion

		#region serialized fields
		[SerializeField]
		private bool m_Debug;
		[SerializeField]
		private LayerMask m_RaycastLayers;
		[SerializeField]
		private float m_MaxRange;
		#endregion

		#region fields
		/// <summary>
		/// Recorded in LateUpdate and compared in the next Update.
		/// </summary>
		private Vector3 m_PosLastFrame;

		private Collider m_Target;
		private Collider[] m_SearchColliders;

		private AggressiveEntity m_Parent;

		private int m_LastUpdateFrame;
		/// <summary>
		/// Visible ray targets in the last update; HasClearPath is true above zero.
		/// </summary>
		private int m_LastSuccessfulHits;

		private TargetDetectorEvent m_OnUpdate = new TargetDetectorEvent();
		protected Vector3 m_FocusPoint;
		protected Space m_FocusPointSpace = Space.Self;

		private Vector3 m_LastPerceivedPosition;
		private float m_LastPerceivedPositionTimeStamp;
		#endregion

		public int FramesSinceLastUpdate { get { return Time.frameCount - m_LastUpdateFrame; } }
		public bool DisplayDebug { get { return m_Debug; } set { m_Debug = value; } }

		public AggressiveEntity Parent { get { return m_Parent; } }

		public bool HasClearPath { get { return m_LastSuccessfulHits > 0; } }
		public Vector3 LastPerceivedPosition
		{
			get { return m_LastPerceivedPosition; }
			protected set
			{
				m_LastPerceivedPosition = value;
				// Every write through this setter also stamps Time.time.
				LastPerceivedPositionTimeStamp = Time.time;
			}
		}
		public float LastPerceivedPositionTimeStamp
		{
			get { return m_LastPerceivedPositionTimeStamp; }
			private set { m_LastPerceivedPositionTimeStamp = value; }
		}
		public int LastSuccessfulHits { get { return m_LastSuccessfulHits; } }
		public int MaxAvailableHits
		{
			get
			{
				// Three Lookcast colliders give 3, none gives 1 because the target itself is then
				// used, and no target yet gives 0.
				return m_SearchColliders != null ? Mathf.Max(1, m_SearchColliders.Length) : m_Target != null ? 1 : 0;
			}
		}
		public float MaxRange { get { return m_MaxRange; } }

		#region public methods
		public void AddUpdateListener(UnityAction<BaseTargetDetector> ua)
		{
			m_OnUpdate.AddListener(ua);
		}
		public void RemoveUpdateListener(UnityAction<BaseTargetDetector> ua)
		{
			m_OnUpdate.RemoveListener(ua);
		}
		public Vector3 GetFocusPoint(Space space = Space.Self)
		{
			// Self space means an offset from this position, not rotated: a world focus (10,0,5)
			// with position (8,0,5) reads as (2,0,0).
			if (space == m_FocusPointSpace)
			{
				return m_FocusPoint;
			}
			else if (space == Space.Self)
			{
				return m_FocusPoint - transform.position;
			}
			return m_FocusPoint + transform.position;
		}

		public void SetFocusPoint(Vector3 point, Space space = Space.Self)
		{
			m_FocusPoint = point;
			m_FocusPointSpace = space;
			UpdateBody();
		}
		public void SetTarget(GameObject target)
		{
			// The object passed needs a Collider; GetComponentsInChildren also returns that
			// collider, so it joins the list if tagged Lookcast.
			m_Target = target.GetComponent<Collider>();
			m_SearchColliders = m_Target.GetComponentsInChildren<Collider>()
					.Where(x => x.tag == "Lookcast")
					.ToArray();
		}
		#endregion

		#region unity methods
		private void Awake()
		{
			m_Parent = GetComponent<AggressiveEntity>();
			OnAwake();
		}

		private void Update()
		{
			OnUpdate();

			// Only a world focus needs refreshing after movement, since a self-space offset moves
			// with the body.
			if (m_FocusPointSpace == Space.World && m_PosLastFrame != transform.position)
			{
				UpdateBody();
			}
		}

		private void LateUpdate()
		{
			m_PosLastFrame = transform.position;
			OnLateUpdate();
		}
		#endregion

		#region virtual methods
		protected abstract void UpdateBody();
		public abstract bool IsPointVisible(Vector3 point, params string[] acceptableTags);
		protected virtual void OnAwake() { }
		protected virtual void OnUpdate() { }
		protected virtual void OnLateUpdate() { }
		#endregion

		#region abstract methods
		protected void UpdateUnObstructedPath()
		{
			if (m_LastUpdateFrame == Time.frameCount)
			{
				// Warns but still runs a second update.
				Debug.LogWarning("shouldn't update more than once each frame");
			}
			m_LastSuccessfulHits = PerformUnObstructedPathUpdate();
			if (m_LastSuccessfulHits > 0)
			{
				// Stores the target root's position, not the collider that was hit.
				LastPerceivedPosition = m_Target.transform.position;
			}
			m_LastUpdateFrame = Time.frameCount;
			// Listeners run after the hit count and last perceived position are updated.
			m_OnUpdate.Invoke(this);
		}
		protected abstract int PerformUnObstructedPathUpdate();

		protected int PerformUnObstructedPathUpdate(Transform raycastOrigin, float maxAngle, float maxRange)
		{
			int successfulHits = 0;
			Vector3 origin = raycastOrigin.position;
			// SetTarget must run first; with no Lookcast colliders the target collider alone is
			// tested.
			Collider[] targets = m_SearchColliders.Length == 0 ? new Collider[] { m_Target } : m_SearchColliders;
			foreach (Collider target in targets)
			{
				HitResult result = HitResult.OUTSIDE_FRUSTUM;
				Vector3 targetVector = target.bounds.center - origin;
				// Range is compared squared, and the angle is measured from this transform's
				// forward, not the ray origin's.
				if (targetVector.sqrMagnitude <= maxRange * maxRange && Vector3.Angle(targetVector, transform.forward) < maxAngle)
				{
					result = HitResult.BLOCKED;
					if (PerformRaycast(origin, target, maxRange, m_RaycastLayers))
					{
						result = HitResult.VISIBLE;
						successfulHits++;
					}
				}
				if (DisplayDebug)
				{
					// Red means outside range or angle, cyan blocked, green visible.
					Debug.DrawRay(origin, targetVector, result == HitResult.OUTSIDE_FRUSTUM ? Color.red : result == HitResult.BLOCKED ? Color.cyan : Color.green);
				}
			}
			return successfulHits;
		}

		protected bool PerformRaycast(Vector3 raycastOrigin, Collider target, float maxRange, params string[] alternativeAcceptableTags)
		{
			return PerformRaycast(raycastOrigin, target, maxRange, m_RaycastLayers, alternativeAcceptableTags);
		}
		/// <summary>
		/// True when the first non-trigger hit is the target, any collider sharing its tag, or one
		/// with an alternative tag; hitting nothing returns false.
		/// </summary>
		protected bool PerformRaycast(Vector3 raycastOrigin, Collider target, float maxRange, int layerMask, params string[] alternativeAcceptableTags)
		{
			RaycastHit hit;
			bool hitTarget = false;

			Vector3 targetVector = target.bounds.center - raycastOrigin;

			if (RAYCAST_TRANSFORM_COUNTER_FRAME != Time.frameCount)
			{
				RESET_RCT_COUNTER();
			}
			RAYCAST_TRANSFORM_COUNTER++;

			if (Physics.Raycast(raycastOrigin, targetVector, out hit, maxRange, layerMask, QueryTriggerInteraction.Ignore))
			{
				if (hit.collider == target)
				{
					hitTarget = true;
				}
				else
				{
					string tag = hit.transform.tag;
					if (tag == target.tag)
					{
						hitTarget = true;
					}
					else if (alternativeAcceptableTags.Any(x => hit.transform.CompareTag(x)))
					{
						hitTarget = true;
					}
				}
			}

			return hitTarget;
		}

		protected bool PerformRaycast(Vector3 raycastOrigin, Vector3 target, float maxRange, params string[] acceptableTags)
		{
			return PerformRaycast(raycastOrigin, target, maxRange, m_RaycastLayers, acceptableTags);
		}

		/// <summary>
		/// Opposite default: hitting nothing counts as clear, so callers check range first. A hit
		/// within 0.05 units of the point (0.0025 squared) or on an acceptable tag is also clear;
		/// anything else blocks.
		/// </summary>
		protected bool PerformRaycast(Vector3 raycastOrigin, Vector3 target, float maxRange, int layerMask, params string[] acceptableTags)
		{
			RaycastHit hit;
			bool blocked = false;

			Vector3 targetVector = target - raycastOrigin;

			if (RAYCAST_COUNTER_FRAME != Time.frameCount)
			{
				RESET_RC_COUNTER();
			}
			RAYCAST_COUNTER++;

			if (Physics.Raycast(raycastOrigin, targetVector, out hit, maxRange, layerMask, QueryTriggerInteraction.Ignore))
			{
				float diff = (hit.point - target).sqrMagnitude;
				if (diff < 0.0025f)
				{
					blocked = false;
				}
				else if (!acceptableTags.Any(x => hit.transform.CompareTag(x)))
				{
					blocked = true;
				}
			}

			return !blocked;
		}
		#endregion

		#region private methods
		private static void RESET_RC_COUNTER()
		{
			RAYCAST_COUNTER = 0;
			// Stamping the frame makes the reset happen only once per frame.
			RAYCAST_COUNTER_FRAME = Time.frameCount;
		}
		private static void RESET_RCT_COUNTER()
		{
			RAYCAST_TRANSFORM_COUNTER = 0;
			RAYCAST_TRANSFORM_COUNTER_FRAME = Time.frameCount;
		}
		#endregion
	}
}
