/*
 * Shared menu navigation for controllers that hold groups of BaseUI elements, one list per menu
 * state. Start creates the compound input; subclasses call SetupList to collect and ID-sort each
 * group, then select an element. Each Update moves the selection circle, advances the vertical
 * auto-repeat timers, records the last pressed direction in m_DeltaX and m_DeltaY, and then passes
 * horizontal, vertical, confirm and back input to the current element or to SetState. Subclasses
 * must override GetStateIndex, and also SetState and TogglePaused where they are reached, because
 * the base versions throw.
 */
using System.Collections.Generic;
using UnityEngine;
using Calsavia.ProjectLight.UI;
using Calsavia.ProjectLight.Input;

namespace Calsavia.ProjectLight.Menu
{
	public class BaseControllerInput :  BaseController
    {
		[Header("Thumbstick auto-input")]
		[Range(0.1f, 10.0f)]
		public float m_AutoStartTime = 0.3f;
		[Range(0.1f, 10.0f)] 
		public float m_AutoChangeTime = 0.1f;
        private bool m_IsInputActive;
        private bool m_IsAutoInputActive;
        private bool m_AutoTick;
        private float m_AutoStartTimer;
        private float m_AutoChangeTimer;

        protected int m_CurrentIndex;
		protected BaseUI m_CurrentUIElement;
		private BaseCompoundInputclass m_Input;

		/// <summary>
		/// One list per menu group, indexed by GetStateIndex. A group is added only when it has
		/// elements, so the list order is the order of successful SetupList calls.
		/// </summary>
		protected List<List<BaseUI>> m_UIElements = new List<List<BaseUI>>();

        protected GameObject m_SelectionCircle;

		/// <summary>
		/// Direction of the last vertical or horizontal button: m_DeltaY is 1 for up and -1 for
		/// down, and m_DeltaX is -1 for left and 1 for right.
		/// </summary>
		protected int m_DeltaY = 1;
		protected int m_DeltaX = 1;

		protected virtual void Start()
		{
			m_Input = new BaseCompoundInputclass { Debug = false };
			m_Input.SetCursorVisibility(Calsavia.Input.Internal.KeyboardAndMouse.ShowCursorState.SHOW_ON_ACTIVITY);
		}

		protected void SetupList(ref List<BaseUI> list, string parentname)
		{
			// GameObject.Find returns only active objects, so the parent must be active when this
			// runs; inactive children are not collected either.
			var array = GameObject.Find(parentname).GetComponentsInChildren<BaseUI>();

			if (array.Length > 0)
			{
				for (int i = 0; i < array.Length; i++)
				{
					list.Add(array[i]);
				}

                // Sorted by GetID, so the index order follows the IDs rather than the hierarchy
                // order.
                SortList(ref list);

				m_UIElements.Add(list);
			}
			else
			{
				Debug.LogError("MenuController couldn't find any " + parentname + " elements!");
			}
		}

		protected virtual void Update()
		{
            // Positions the circle on the element chosen on an earlier frame, before this frame's
            // input changes it.
            SetSelectionToCurrentElement();

            m_IsInputActive = IsVerticalHeld();
            AutoInputUpdate();
            // Runs before the horizontal and vertical checks below, so they use the direction
            // pressed this frame.
            CheckKeyboardInput();

			// m_CurrentUIElement must already be set, for example by SetCurrentElementFirst,
			// before the first Update.
			m_CurrentUIElement.SetHorizontalInput(IsHorizontalHeld());
			if (WasHorizontalPressed())
				m_CurrentUIElement.ChangeHorizontalValue(m_DeltaX);

		    if (WasVerticalPressed())
		        SetCurrentElement(m_CurrentIndex);

		    if (WasConfirmPressed())
			    m_CurrentUIElement.OnPressed();

            if (WasBackPressed())
                SetState(State.MAIN);

		    // Auto-repeat step: one extra move in the direction of the last vertical press.
		    if (m_AutoTick)
		    {
		        m_AutoTick = false;
		        SetCurrentElement(m_CurrentIndex);
		    }
		}

        protected void PauseUpdate()
        {
            if (WasPausePressed())
                TogglePaused();
        }

        private void AutoInputUpdate()
        {
            // With the defaults, once vertical input has been held for just over 0.3 s, m_AutoTick
            // is raised each time the change timer passes 0.1 s. Releasing the input resets both
            // timers. Unscaled time keeps this working when Time.timeScale is 0.
            if (m_IsInputActive)
            {
                m_AutoStartTimer += Time.unscaledDeltaTime;
                m_IsAutoInputActive = m_AutoStartTimer > m_AutoStartTime;

                if (m_IsAutoInputActive)
                {
                    m_AutoChangeTimer += Time.unscaledDeltaTime;

                    if (m_AutoChangeTimer > m_AutoChangeTime)
                    {
                        m_AutoTick = true;
                        m_AutoChangeTimer = 0.0f;
                    }
                }
            }
            else
            {
                m_IsAutoInputActive = false;
                m_AutoTick = false;
                m_AutoStartTimer = 0.0f;
                m_AutoChangeTimer = 0.0f;
            }
        }

		private void CheckKeyboardInput()
        {
            if (m_Input.IsButtonDown(Action.MENU_LEFT))
                m_DeltaX = -1;
            else if (m_Input.IsButtonDown(Action.MENU_RIGHT))
                m_DeltaX = 1;

            if (m_Input.IsButtonDown(Action.MENU_UP))
                m_DeltaY = 1;
            else if (m_Input.IsButtonDown(Action.MENU_DOWN))
                m_DeltaY = -1;
        }

		private bool IsHorizontalHeld()
		{
			return m_Input.IsButtonDown(Action.MENU_LEFT) || m_Input.IsButtonDown(Action.MENU_RIGHT);
		}

        private bool IsVerticalHeld()
        {
            return m_Input.IsButtonDown(Action.MENU_UP) || m_Input.IsButtonDown(Action.MENU_DOWN);
        }

        private bool WasConfirmPressed()
		{
			return m_Input.WasButtonPressed(Action.MENU_CONFIRM);
		}

		private bool WasBackPressed()
		{
			return m_Input.WasButtonPressed(Action.MENU_BACK);
		}

        private bool WasPausePressed()
        {
            return m_Input.WasButtonPressed(Action.PAUSE);
        }

		private bool WasHorizontalPressed()
		{
			return m_Input.WasButtonPressed(Action.MENU_LEFT) || m_Input.WasButtonPressed(Action.MENU_RIGHT);
		}

        private bool WasVerticalPressed()
        {
            return m_Input.WasButtonPressed(Action.MENU_UP) || m_Input.WasButtonPressed(Action.MENU_DOWN);
        }

        protected void SortList(ref List<BaseUI> buttons)
		{
			for (int i = 0; i < buttons.Count; i++)
			{
				// Bubble sort by ascending GetID; the strict comparison keeps equal IDs in their
				// found order. Example: IDs 2,0,1 become 0,1,2.
				for (int j = 0; j < buttons.Count - 1; j++)
				{
					if (buttons[j].GetID() > buttons[j + 1].GetID())
					{
						BaseUI temp = buttons[j];
						buttons[j] = buttons[j + 1];
						buttons[j + 1] = temp;
					}
				}
			}
		}

		protected GameObject GetElementParent(int index)
		{
			// Uses the first element's transform parent as the group's container object.
			return m_UIElements[index][0].transform.parent.gameObject;
		}

		protected int GetElementInRange(int i, int upper, int delta)
		{
			return Range(i + delta, upper, 0);
		}

		private int Range(int i, int upper, int lower = 0)
		{
			// Wraps i into [lower, upper). Example with upper 4 and lower 0: i = -1 gives -1 % 4 =
			// -1, plus 4 = 3, and i = 4 gives 0. Equal upper and lower would divide by zero, so
			// groups must be non-empty.
			int value = i % (upper - lower);
			return lower + (value < 0 ? value + (upper - lower) : value);
		}

        /// <summary>
        /// Sets selection to element next to current element
        /// </summary>
		public void SetCurrentElement(int index)
		{
			// Steps from m_CurrentIndex by -m_DeltaY with wrap-around: up (m_DeltaY 1) moves to
			// the previous index and down moves to the next. Passing the same step to SetElement
			// skips disabled elements in that direction.
			SetElement(m_CurrentIndex = GetElementInRange(m_CurrentIndex, m_UIElements[GetStateIndex()].Count, -m_DeltaY), -m_DeltaY, true);
		}

	    public override void SetCurrentElementHover(int index)
	    {
            // Hover on the already selected index is ignored; otherwise that index is selected,
            // skipping disabled entries forward.
            if (index != m_CurrentIndex)
		        SetElement(m_CurrentIndex = index, 1, true);
	    }

		public void SetCurrentElementFirst()
		{
			// Selects index 0, or the next enabled element after it, without the selection sound.
			SetElement(m_CurrentIndex = 0, 1, false);
		}

		private void SetElement(int index, int delta = 1, bool sound = true)
		{
			// Unity's bool conversion treats a missing or destroyed element as false.
			if (m_CurrentUIElement)
				m_CurrentUIElement.OnDeselected();

            m_CurrentUIElement = m_UIElements[GetStateIndex()][index];
            // Advances by delta with wrap-around until an enabled element is found, keeping
            // m_CurrentIndex in step. The loop ends only if the group holds an enabled element.
            while (!m_CurrentUIElement.GetEnabled())
            {
                m_CurrentUIElement = m_UIElements[GetStateIndex()][m_CurrentIndex = GetElementInRange(m_CurrentIndex, m_UIElements[GetStateIndex()].Count, delta)];
            }

			m_CurrentUIElement.OnSelected(sound);
        }

        public void SetSelectionToCurrentElement()
        {
            if(m_CurrentUIElement)
                m_SelectionCircle.transform.position = m_CurrentUIElement.transform.position;
        }

		public virtual void SetState(State newstate)
		{
			throw new System.NotSupportedException();
		}

        public virtual void SetState(GameState newState)
        {
            throw new System.NotSupportedException();
        }

        public virtual void TogglePaused()
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Must be overridden to give the index into m_UIElements for the active group.
		/// </summary>
		protected virtual int GetStateIndex()
		{
			throw new System.NotFiniteNumberException();
		}
    }
}
