/*
 * A button that takes a mouse click only while it is hovered, enabled and menu input is allowed. A
 * press locks menu input, shows the pressed color and fires the interact events after a real-time
 * delay. Select and deselect also trigger the animator, but only while every parent object is
 * active.
 */
using Calsavia.ProjectLight.Event;
using UnityEngine;

namespace Calsavia.ProjectLight.UI
{
	public class Button : BaseUIHover
	{
		private Animator m_Animator;

		public override void Awake()
		{
			base.Awake();

			m_Animator = GetComponent<Animator>();
		}

		private void Update()
		{
			if (UnityEngine.Input.GetMouseButtonDown(0) && m_Enabled && Singleton<Toolbox>.Instance.m_AllowMenuInput && m_Hovered)
			{
				OnPressed();
			}
		}

		public override int GetID()
		{
			return m_ID;
		}

		/// <summary>
		/// Disabling deselects first, because deselecting restores the base color and would
		/// overwrite the disabled color. Enabling restores the base color only when the button is
		/// not selected.
		/// </summary>
		public override void SetEnabled(bool enabled)
		{
			m_Enabled = enabled;

			if(!m_Enabled)
			{
				if (m_Selected)
					OnDeselected();

				m_CurrentImage.color = m_DisabledColor;
			}
			else if (!m_Selected)
				m_CurrentImage.color = m_BaseColor;
		}

		public override bool GetEnabled()
		{
			return m_Enabled;
		}

		public bool GetHovered()
		{
			return m_Hovered;
		}

		public bool GetSelected()
		{
			return m_Selected;
		}

		public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData data)
		{
			base.OnPointerEnter(data);
		}

		public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData data)
		{
			base.OnPointerExit(data);
		}

		public override void OnSelected(bool sound = true)
		{
			base.OnSelected(sound);

			if(IsParentEnabled() && m_Animator)
				m_Animator.SetTrigger("SelectEntry");
		}

		public override void OnDeselected()
		{
			base.OnDeselected();

			if(IsParentEnabled() && m_Animator)
				m_Animator.SetTrigger("Deselected");
		}

		public override void OnPressed()
		{
			Singleton<EventManager>.Instance.OnUIElementPressed();

			if (m_Animator)
				m_Animator.SetTrigger("Pressed");
		
			StartCoroutine(SetPressedColor());

			Singleton<Toolbox>.Instance.m_AllowMenuInput = false;
		}

		/// <summary>
		/// Waits in real time, so with m_PressedTime 0.5 the events fire half a second after the
		/// click even while paused, and input stays locked until then.
		/// </summary>
		private System.Collections.IEnumerator SetPressedColor()
		{
			m_CurrentImage.color = m_PressedColor;
			yield return new WaitForSecondsRealtime(m_PressedTime);

			m_CurrentImage.color = m_Selected ? m_SelectedColor : m_BaseColor;

			Singleton<Toolbox>.Instance.m_AllowMenuInput = true;

			m_InteractEvents.Invoke();
		}

		public override void SetHorizontalValue(float val) {}

		public override void ChangeHorizontalValue(int delta) {}

		public override float GetHorizontalValue() { return 0; }

	}
}
