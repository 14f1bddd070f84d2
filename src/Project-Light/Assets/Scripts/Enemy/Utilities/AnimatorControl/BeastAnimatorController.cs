/*
 * Drives a beast's animator parameters from its nav mesh agent and entity states. Each frame it
 * derives a target turn rate from the steering target, eases the move-angle parameter toward it,
 * then writes a speed ratio. Awake needs an Animator here and a NavMeshAgent and AggressiveEntity
 * on a parent. It registers state listeners that fire the attack trigger and, while looking, set
 * the look flag and subscribe the look angle to aggravation events.
 */
using UnityEngine;
using UnityEngine.AI;
using Calsavia.ProjectLight.Enemy.Entities;
using Calsavia.ProjectLight.Enemy.EntityState;
namespace Calsavia.ProjectLight.Enemy.Utilities.AnimatorControl
{
	public class BeastAnimatorController : MonoBehaviour
	{
		private Animator m_Ani;
		private NavMeshAgent m_NavAgent;
		private AggressiveEntity m_Beast;
		/// <summary>
		/// Signed bearing to the steering target from the previous frame, kept to get the per-frame
		/// change.
		/// </summary>
		private float m_LastRotation;
		private float m_TargetRotation;

		#region fields that aren't modified during the lifetime of the object
		[Header("fields that aren't modified during the lifetime of the object")]
		[SerializeField]
		private string m_AttackAnimatorTrigger = "TriggerPounce";
		[SerializeField]
		private string m_AniMoveAngle = "moveAngle";
		[SerializeField]
		private string m_Look = "IsLooking";
		[SerializeField]
		private string m_LookAngleName = "LookAngle";
		[SerializeField]
		private string m_MovementSpeedName = "movementSpeed";
		#endregion

		#region values for balancing
		[Header("values for balancing")]
		[SerializeField, Range(0f, 2f)]
		private float m_RotationSpeed = 1f;
		#endregion

		#region unity method definitions
		private void Awake()
		{
			m_Ani = GetComponent<Animator>();
			m_NavAgent = GetComponentInParent<NavMeshAgent>();
			m_Beast = GetComponentInParent<AggressiveEntity>();

			m_Beast.AddStateEnteredListener(OnStateEntered);
			m_Beast.AddStateExitedListener(OnStateExited);
		}

		private void Start()
		{

		}

		private void Update()
		{
			UpdateTargetMovementAngle(Time.deltaTime);
			UpdateCurrentMovementAngle(Time.deltaTime);

			UpdateMovementSpeed(Time.deltaTime);
		}
		#endregion

		#region private method definitions
		private void UpdateMovementSpeed(float deltaTime)
		{
			float agentSpeed = m_NavAgent.speed;
			// Passive states divide by twice the agent speed, so with speed 4 and velocity 4 the
			// parameter is 0.5 while roaming but 1 while chasing.
			switch (m_Beast.CurrentStateType)
			{
				case EntityState.StateType.ROAMING:
				case EntityState.StateType.PATROLLING:
				case EntityState.StateType.LOOKING:
					agentSpeed *= 2;
					break;
			}
			m_Ani.SetFloat(m_MovementSpeedName, m_NavAgent.velocity.magnitude / agentSpeed);
		}
		private void UpdateTargetMovementAngle(float deltaTime)
		{
			Vector3 target = m_NavAgent.steeringTarget - transform.position;

			float rotation = Vector3.Angle(transform.forward, target);
			// Vector3.Angle is unsigned; a target more than 90 degrees from the left axis lies on
			// the right, so right turns become negative.
			if (Vector3.Angle(-transform.right, target) > 90)
			{
				rotation = -rotation;
			}

			// Bearing change scaled by how far the agent may turn this frame: going from 28 to 30
			// degrees with dt 0.02 and angularSpeed 120 gives 2 / 2.4 ≈ 0.83.
			m_TargetRotation = (rotation - m_LastRotation) / (deltaTime * m_NavAgent.angularSpeed);
			m_LastRotation = rotation;
		}
		private void UpdateCurrentMovementAngle(float deltaTime)
		{
			float current = m_Ani.GetFloat(m_AniMoveAngle);
			float change = m_TargetRotation - current;
			float rotationAmount = m_RotationSpeed * deltaTime;
			if (change < 0)
			{
				rotationAmount = -rotationAmount;
			}
			// Moves at most m_RotationSpeed per second and lands exactly when closer than one
			// step, e.g. a 0.01 gap with a 0.02 step moves 0.01.
			if (Mathf.Abs(change) < Mathf.Abs(rotationAmount))
			{
				rotationAmount = change;
			}
			m_Ani.SetFloat(m_AniMoveAngle, current + rotationAmount);
		}
		/// <summary>
		/// Parameters are ignored and only match the aggravation listener; a target on the left
		/// gives a negative angle here, and 45 degrees maps to 1.
		/// </summary>
		private void UpdateLookAngle(AggressiveEntity arg0, Vector3 arg1, float arg2)
		{
			Vector3 target = m_Beast.PrimaryTargetDetector.GetFocusPoint(Space.Self);
			float angle = Vector3.Angle(transform.forward, target);

			float lrSide = Vector3.Angle(-transform.right, target);
			if (lrSide < 90)
			{
				angle = -angle;
			}

			m_Ani.SetFloat(m_LookAngleName, angle / 45);
		}
		#endregion


		private void OnStateEntered(Entity entity, BaseEntityState previous)
		{
			if (entity.CurrentStateType == EntityState.StateType.ATTACKING)
			{
				m_Ani.SetTrigger(m_AttackAnimatorTrigger);
			}
			else if (entity.CurrentStateType == EntityState.StateType.LOOKING)
			{
				m_Ani.SetBool(m_Look, true);
				// Set once on entry so the look angle is valid before the first aggravation event.
				UpdateLookAngle(null, Vector3.zero, 0);
				m_Beast.AddOnEntityAggravatedListener(UpdateLookAngle);
			}
		}

		private void OnStateExited(Entity entity, BaseEntityState previous)
		{
			if (entity.CurrentStateType == EntityState.StateType.LOOKING)
			{
				m_Ani.SetBool(m_Look, false);
				m_Beast.RemoveOnEntityAggravatedListener(UpdateLookAngle);
			}
		}
	}
}
