/*
 * Fires the change-husk event on any frame where next or previous husk is pressed. The input
 * handler is taken once at Start from the toolbox player, which must already be set.
 */
using Calsavia.ProjectLight.Player;
using UnityEngine;
using UnityEngine.Events;

namespace Calsavia.ProjectLight.Tutorial
{
	/// <summary>
	/// Tutorial input listener for invoking tutorial popup events
	/// </summary>
	public class TutorialInputListener : MonoBehaviour
	{
		[SerializeField] private UnityEvent m_ChangeSelectedHuskEvent;
		private PlayerInputHandler m_Input; 

		private void Start()
		{
			m_Input = Singleton<Toolbox>.Instance.m_Player.GetComponent<PlayerInputHandler>();
		}

		private void Update()
		{
			if (m_Input.WasHuskNextPressed() || m_Input.WasHuskPreviousPressed())
				m_ChangeSelectedHuskEvent.Invoke();
		}
	}
}
