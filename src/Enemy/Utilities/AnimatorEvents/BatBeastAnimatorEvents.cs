/*
 * Starts a beast growl tied to this transform and the parent rigidbody through the shared event
 * manager, and turns step animation events into footsteps.
 */
using Calsavia.ProjectLight.Enemy.Utilities.TargetDetection;
using UnityEngine;
namespace Calsavia.ProjectLight.Enemy.Utilities.AnimatorEvents
{
	public class BatBeastAnimatorEvents : MonoBehaviour
	{
		[SerializeField]
		private HearingTargetDetector m_TargetDetector;

		#region unity methods
		private void Start()
		{
			Singleton<Event.EventManager>.Instance.BeastGrowl(transform, GetComponentInParent<Rigidbody>());
		}
		#endregion

		public void BarkEnd()
		{
		}

		public void Step(AnimationEvent anEvent)
		{
			// Clips blended at half weight or less stay silent.
			if (anEvent.animatorClipInfo.weight > 0.5f)
			{
				Singleton<Event.EventManager>.Instance.BeastFootsteps(transform.position);
			}
		}
	}
}
