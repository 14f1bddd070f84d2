using Calsavia.ProjectLight.Event;
using Calsavia.ProjectLight.Input;
using Calsavia.ProjectLight.Menu;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Calsavia.ProjectLight.UI
{
	/// <summary>
	/// Base class for elements that can be hovered or highlighted.
	/// </summary>
	[RequireComponent(typeof(Image))]
	public class BaseUIHover : BaseUI
	{
		[Header("Interact events")]
		public UnityEvent m_InteractEvents;						// The events that will be invoked when this class is interacted with

		[Header("Element sorting ID")]
		public int m_ID = 0;									// The ID of this element to work with its parent owner

		[Header("Current element state")]
		public State m_State;

		// The UI elements hover and selection state.
		protected bool m_Hovered;		// The state if the element has been hovered upon.
		protected bool m_Selected;		// The state if the element has been selected.

		[Header("Element state images")]
		public Sprite m_SelectedImage;

		// Sprites on what to set the UI element as
		protected Sprite m_BaseSprite;					// The base sprite to set this UI element to. This element will revert to this sprite if another sprite is nullified

		// Color states that will effect the color of the UI element
		[Header("Element state colors")]
		public Color m_SelectedColor = Color.red;       // the selected color of this element
		public Color m_PressedColor = Color.blue;   // the pressed color of this element
		[Range(0.0f, 10.0f)]
        public float m_PressedTime = 0.5f;                  // the time the pressed color will stay active
        public Color m_DisabledColor = Color.gray;      // the disable color of this element
		protected Color m_BaseColor = Color.white;

		protected bool m_Enabled = true;				// the enabled state of this button

		protected Image m_CurrentImage;					// The current image seen in the UI element
		protected Text m_Text;							// The text of the element, if any
		protected BaseControllerInput m_Controller;		// The controller used to set the current element

		private Vector3 m_StartScale = Vector3.one;		// The scale of the UI element when loaded

		/// <summary>
		/// Awake this instance
		/// </summary>
		public override void Awake()
		{
			m_CurrentImage = GetComponent<Image>();
			// Anything that changes the Image before Awake becomes the base look.
			m_BaseColor = m_CurrentImage.color;

			m_BaseSprite = m_CurrentImage.sprite;

			m_Text = GetComponentInChildren<Text>();
			// This takes the first BaseControllerInput found in the scene; with several
			// controllers, hover reports go to that one only.
			m_Controller = FindObjectOfType<BaseControllerInput>();

			// The scale is captured here so OnDisable can undo any animated selection scale.
			m_StartScale = transform.localScale;
		}

		/// <summary>
		/// Changes the horizontal control value of this element
		/// </summary>
		/// <param name="delta">Delta.</param>
		public override void ChangeHorizontalValue(int delta) {}

		/// <summary>
		/// Sets the enabled state
		/// </summary>
		/// <param name="state">If set to <c>true</c> state.</param>
		public override void SetEnabled(bool state) { m_Enabled = state; }

		/// <summary>
		/// Gets the enabled value of this element
		/// </summary>
		public override bool GetEnabled() { return m_Enabled; }

		/// <summary>
		/// Gets the ID of this element.
		/// </summary>
		/// <returns>The I.</returns>
		public override int GetID() 
		{
			return m_ID;
		}

		/// <summary>
		/// Gets the current horizontal value of this element
		/// </summary>
		public override float GetHorizontalValue() 
		{
			return 0f;
		}

		/// <summary>
		/// Method to call when the element is pressed / triggered
		/// </summary>
		public override void OnPressed() {}

		/// <summary>
		/// Sets the horizontal value directly rather than by changing on left the right access
		/// </summary>
		/// <param name="val">Value.</param>
		public override void SetHorizontalValue(float val) {}

		/// <summary>
		/// Raises the pointer enter event. Tells the base controller to set the current element state to this UI element.
		/// </summary>
		/// <param name="data">Data.</param>
		public override void OnPointerEnter(PointerEventData data)
		{
			// Hover is ignored while the element is disabled or menu input is blocked. Pointer
			// exit still clears m_Hovered in every case.
			if (m_Enabled && Singleton<Toolbox>.Instance.m_AllowMenuInput)
			{
				OnSelected();

				m_Hovered = true;
				// The controller is told the element's ID after the element has already selected
				// itself.
				m_Controller.SetCurrentElementHover(m_ID);
			}
		}

		/// <summary>
		/// Raises the pointer exit event. Tells the menu this element has been hovered off of.
		/// </summary>
		/// <param name="data">Data.</param>
		public override void OnPointerExit(PointerEventData data)
		{
			m_Hovered = false;
		}

		/// <summary>
		/// Called when the element is selected / hovered by pointer or input. 
		/// Sets the value of selected to true and initiates a call to play a select UI sound
		/// </summary>
		/// <param name="sound">Sound.</param>
		public override void OnSelected(bool sound = true) 
		{
			// Passing false selects the element without the selection sound.
			if(sound)
				Singleton<EventManager>.Instance.OnUIElementSelected();
		
			m_State = State.HOVERED;

			// A null selected sprite keeps whatever sprite is currently shown.
			m_CurrentImage.sprite = m_SelectedImage ? m_SelectedImage : m_CurrentImage.sprite;
			m_CurrentImage.color = m_SelectedColor;
		
			m_Selected = true;
		}

		/// <summary>
		/// Called when the element is deselected. 
		/// Sets the state back to neutral
		/// </summary>
		public override void OnDeselected() 
		{
			m_State = State.NONE;

			// A null base sprite likewise keeps the current sprite.
			m_CurrentImage.sprite = m_BaseSprite ? m_BaseSprite : m_CurrentImage.sprite;
			m_CurrentImage.color = m_BaseColor;

			m_Hovered = false;
			m_Selected = false;
		}

		/// <summary>
		/// Gets the text element of this element
		/// </summary>
		/// <returns>Text element</returns>
		public Text GetText()
		{
			return m_Text;
		}

		public override void SetHorizontalInput(bool state) {}

		/// <summary>
		/// Makes sure the element will not display its "selected" scale in size when it does not need to. Resets the scale if needed
		/// </summary>
		private void OnDisable()
		{
			// Without this reset, an element disabled mid-animation would reappear at its selected
			// scale.
			transform.localScale = m_StartScale;
		}

		/// <summary>
		/// Returns whether all parent objects are active to avoid picking up UI elements if the parent is disabled
		/// </summary>
		/// <returns><c>true</c>, if parent was enabled, <c>false</c> otherwise.</returns>
		protected virtual bool IsParentEnabled()
		{
			// This assumes the element has a parent transform. It returns false at the first
			// inactive ancestor, all the way up to the root.
			Transform parent = this.transform.parent;
			if (!parent.gameObject.activeSelf)
				return false;
			
			while(parent.parent)
			{
				if (parent.parent.gameObject.activeSelf)
					parent = parent.parent;
				else
					return false;
			}

			return parent.gameObject.activeSelf;
		}

		public override void SetDefaultValue(object var) {}
	}
}
