using UnityEngine;
using UnityEngine.EventSystems;

namespace Calsavia.ProjectLight.UI
{
	/// <summary>
	/// This is the base class all buttons / sliders / dropdowns will be based on
	/// </summary>
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class BaseUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>
		/// Awake this instance
		/// </summary>
		public abstract void Awake();

		/// <summary>
		/// Method to call when the element is pressed / triggered
		/// </summary>
		public abstract void OnPressed();

		/// <summary>
		/// Raises the pointer enter event
		/// </summary>
		/// <param name="data">Data</param>
		public abstract void OnPointerEnter(PointerEventData data);

		/// <summary>
		/// Raises the pointer exit event
		/// </summary>
		/// <param name="data">Data.</param>
		public abstract void OnPointerExit(PointerEventData data);

		/// <summary>
		/// Gets the ID of this element
		/// </summary>
		/// <returns>The I.</returns>
		public abstract int GetID();

		/// <summary>
		/// Sets the enabled state
		/// </summary>
		/// <param name="state">If set to <c>true</c> state.</param>
		public abstract void SetEnabled(bool state);

		/// <summary>
		/// Gets the enabled value of this element
		/// </summary>
		public abstract bool GetEnabled();

		/// <summary>
		/// Called when the element is selected / hovered by pointer or input
		/// </summary>
		/// <param name="sound">Sound.</param>
		public abstract void OnSelected(bool sound = true);

		/// <summary>
		/// Called when element is deselected
		/// </summary>
		public abstract void OnDeselected();

		/// <summary>
		/// Sets the horizontal value directly rather than by changing on left the right access
		/// </summary>
		/// <param name="val">Value.</param>
		public abstract void SetHorizontalValue(float val);

		/// <summary>
		/// Sets the default value of the element
		/// </summary>
		/// <param name="var">Variable.</param>
		public abstract void SetDefaultValue(object var);

		/// <summary>
		/// Changes the horizontal control value of this element
		/// </summary>
		/// <param name="delta">Delta.</param>
		public abstract void ChangeHorizontalValue(int delta);

		/// <summary>
		/// Gets the current horizontal value of this element
		/// </summary>
		public abstract float GetHorizontalValue();

		/// <summary>
		/// Sets the horizontal input availability for this element.
		/// </summary>
		/// <param name="state"></param>
		public abstract void SetHorizontalInput(bool state);
	}
}
