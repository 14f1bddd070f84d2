/*
 * Starts a husk moan on the shared event manager, keeping the instance so OnDestroy can stop it,
 * and plays footsteps on step animation events.
 */
using UnityEngine;

using FMOD.Studio;

namespace Calsavia.ProjectLight.Enemy.Utilities.AnimatorEvents
{
	public class HuskAnimatorEvents : MonoBehaviour
	{
		#region Member Variables
		private EventInstance m_HuskMoanEvent;
		#endregion

		#region unity methods
		private void Start()
		{
			m_HuskMoanEvent = Singleton<Event.EventManager>.Instance.HuskMoan(transform, GetComponentInParent<Rigidbody>());
		}

		public void Step()
		{
			Singleton<Event.EventManager>.Instance.HuskFootsteps(transform.position);
		}

		private void OnDestroy()
		{
			// Skipped once the manager is gone during teardown.
			if (Event.EventManager.Instance)
			{
				Singleton<Event.EventManager>.Instance.StopHuskMoan(m_HuskMoanEvent);
			}
		}
		#endregion
	}
}
