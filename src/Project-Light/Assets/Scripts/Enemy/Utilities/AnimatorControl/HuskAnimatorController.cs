/*
 * Animates a husk from its nav agent, possession state and orders. Update writes movement speed as
 * a percentage of agent speed. While the order is STAY, it aims a head-look target at the player
 * and eases LookAngle toward it; a player behind schedules a delayed return to zero, which is
 * cancelled once the player is in front again. State entry toggles Taken around SPECIAL, and
 * OnHuskCommanded sets IsFollowing.
 */
using UnityEngine;
using UnityEngine.AI;
using Calsavia.ProjectLight.Enemy.Entities;
using Calsavia.ProjectLight.Enemy.EntityState;
namespace Calsavia.ProjectLight.Enemy.Utilities.AnimatorControl
{
	public class HuskAnimatorController : MonoBehaviour
	{
		#region time values for balancing
		[SerializeField]
		private float m_LookForwardDelay = 1f;
		#endregion

		#region values for balancing
		[SerializeField]
		private float m_LookRotationSpeed = 180;
		#endregion

		private Animator m_Ani;
		private Husk m_Husk;
		private NavMeshAgent m_NavAgent;
		private PossessedHuskState m_State;

		private float m_TargetLookAngle;

		#region unity methods
		private void Awake()
		{
			m_Ani = GetComponent<Animator>();
			m_Husk = GetComponentInParent<Husk>();
			m_NavAgent = GetComponentInParent<NavMeshAgent>();
			m_State = GetComponentInParent<PossessedHuskState>();
		}

		private void Start()
		{
			m_Husk.AddStateEnteredListener(OnHuskEnterState);
		}

		private void Update()
		{
			// E.g. velocity 1.5 at speed 3 gives 0.5; possessed but not running halves it to 0.25,
			// written as 25.
			float movSpeed = m_NavAgent.velocity.magnitude / m_NavAgent.speed;
			if (m_Husk.IsPossessed && !m_State.IsRunning)
			{
				movSpeed *= 0.5f;
			}
			m_Ani.SetFloat("movementSpeed", Mathf.Clamp01(movSpeed) * 100);

			if (m_State.CurrentOrder == Husk.HuskOrder.STAY)
			{
				UpdateTargetLookDirection();
				UpdateLookDirection();
			}
		}
		#endregion

		#region core functionality
		private void UpdateLookDirection()
		{
			float angle = m_Ani.GetFloat("LookAngle");

			float rotationAmount = m_LookRotationSpeed * Time.deltaTime;
			// The step is capped at the remaining gap and then signed toward the target: at 180
			// degrees per second and dt 0.02, a 2 degree gap closes exactly instead of moving 3.6.
			if (Mathf.Abs(m_TargetLookAngle - angle) < rotationAmount)
			{
				rotationAmount = Mathf.Abs(m_TargetLookAngle - angle);
			}
			if (angle > m_TargetLookAngle)
			{
				rotationAmount = -rotationAmount;
			}

			m_Ani.SetFloat("LookAngle", angle + rotationAmount);
		}
		private void UpdateTargetLookDirection()
		{
			Vector3 forward = transform.forward;
			Vector3 target = m_Husk.Player.transform.position - transform.position;

			float angle = Vector3.Angle(target, forward);
			
			if (angle <= 90)
			{
				//Play look-at animation

				if (IsInvoking("LookForward"))
				{
					CancelInvoke("LookForward");
				}

				// A player on the right makes the angle negative.
				float lrSide = Vector3.Angle(target, transform.right);
				if (lrSide < 90)
				{
					angle = -angle;
				}

				m_TargetLookAngle = angle;
			}
			else if (!IsInvoking("LookForward") && m_Ani.GetFloat("LookAngle") != 0)
			{
				// Scheduled only when none is pending and the head is off-centre; Invoke finds
				// LookForward by name, so renaming that method breaks this.
				Invoke("LookForward", m_LookForwardDelay);
			}
		}

		private void LookForward()
		{
			m_TargetLookAngle = 0;
		}

		#endregion

		private void OnHuskEnterState(Entity entity, BaseEntityState previousState)
		{
			if (entity.CurrentStateType == StateType.SPECIAL)
			{
				m_Ani.SetBool("Taken", true);
			}
			else if (previousState != null && previousState.StateType == StateType.SPECIAL)
			{
				m_Ani.SetBool("Taken", false);
			}
		}


		#region public methods
		public void OnHuskCommanded(Husk.HuskOrder order)
		{
			switch (order)
			{
				case Husk.HuskOrder.FOLLOW:
					m_Ani.SetBool("IsFollowing", true);
					break;
				case Husk.HuskOrder.STAY:
					m_Ani.SetBool("IsFollowing", false);
					break;
				default:
					break;
			}
		}
		#endregion
	}
}
