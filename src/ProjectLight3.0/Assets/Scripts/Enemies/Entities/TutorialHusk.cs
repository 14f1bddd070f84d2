using UnityEngine;
using UnityEngine.Events;

namespace Calsavia.ProjectLight.Enemy.Entities
{
	/// <summary>
	/// This class is a husk used fore the tutorial for triggering events with possession and rope orders
	/// </summary>
	public class TutorialHusk : Husk
	{
		/// <summary>
		/// Each of the three events is replaced after it fires. This drops all listeners wired in
		/// the Inspector, so each event reaches its listeners only once.
		/// </summary>
		[SerializeField] private UnityEvent m_PossessEvent;	// the possess event
		[SerializeField] private UnityEvent m_OrderEvent;	// the order event
		[SerializeField] private UnityEvent m_SwapEvent;	// the swapping event, this one only happens once if the husk was ordered


		/// <summary>
		/// This is set on the first order and never cleared, so the swap event can fire on any
		/// later swap.
		/// </summary>
		private bool m_Order = false;					//  if the husk was ordered

		/// <summary>
		/// Order the specified order to the husk
		/// </summary>
		/// <param name="order">Order.</param>
		public override void Order(Husk.HuskOrder order)
		{
			// The base order runs before the tutorial listeners are invoked.
			base.Order(order);

			m_Order = true;
			m_OrderEvent.Invoke();
		
			// Later orders still run base.Order and set m_Order, but they no longer reach the
			// original listeners.
			m_OrderEvent = new UnityEvent(); //clear the event listeners after first use
		}

		public override void Possess()
		{
			base.Possess();

			m_PossessEvent.Invoke();
		
			// Only the first possession notifies the tutorial listeners.
			m_PossessEvent = new UnityEvent(); //clear the event listeners after first use.
		}

		public override void Swap()
		{
			base.Swap();

			//only happen when the husk was ordered.
			if(m_Order)
			{
				m_SwapEvent.Invoke();
				m_SwapEvent = new UnityEvent();
			}
		}
	}
}
