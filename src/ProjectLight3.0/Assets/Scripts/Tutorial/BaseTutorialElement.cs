using UnityEngine;
using UnityEngine.Events;

namespace Calsavia.ProjectLight.Tutorial
{
	/// <summary>
	/// This class handles the base tutorial element which allows text points to follow the camera and move accordingly to the within events
	/// </summary>
	public class BaseTutorialElement : MonoBehaviour
	{
		[SerializeField] private UnityEvent m_MoveEvent;			// The event that moves this script along
		[SerializeField] private GameObject m_ObjectToMove;			// The transform to move around

		// Initial requirements that will do most work on whether or not this script will increment it's next event
		[SerializeField] private bool m_InitialRequirements;		// If this script will need to meet an initial requirement
		/// <summary>
		/// This many SetNextText calls are only counted before the first move happens.
		/// </summary>
		[SerializeField] private int m_InitialRequirementsCounter;	// The amount of incrementations needed to be added to the current requirements counter

		private RectTransform m_ObjectTransform;		// the transform on the object to transform
		private int m_CurrentIndex = 0;
		private int m_CurrentRequireCounter = 0;		// the current requirements counter

		[SerializeField, Range(0, 10)] private int m_Elements = 3;														// the total elements within this transform to increment the text

		[SerializeField] private Vector3 m_MovementIncrease = Vector3.zero;												// The amount of movement to increment the object's transform against on each event

		private Vector3 m_MovetoPosition = Vector3.zero;																// Where the text box will become over time

		/// <summary>
		/// m_ObjectToMove must have a RectTransform. The target starts at its current position, so
		/// nothing moves before the first event.
		/// </summary>
		void Awake()
		{
			m_ObjectTransform = m_ObjectToMove.GetComponent<RectTransform>();
			m_MovetoPosition = m_ObjectTransform.localPosition;
		}

		void Update()
		{
			// The element faces the same way as Camera.main every frame, which needs a main camera
			// in the scene.
			transform.rotation = Quaternion.LookRotation(Camera.main.transform.forward, Camera.main.transform.up);
			// Lerp with 5 * deltaTime eases in: each frame covers about 5 × dt of the remaining
			// distance, roughly 8% at 60 fps.
			m_ObjectTransform.localPosition = Vector3.Lerp(m_ObjectTransform.localPosition, m_MovetoPosition, 5 * Time.deltaTime);
		}

		/// <summary>
		/// Sets the next text box if it meets the requirements to set the next box
		/// </summary>
		public void SetNextText()
		{
			// With a counter of 2, calls 1 and 2 only count and call 3 moves. With a counter of 0,
			// the first call moves.
			if(m_InitialRequirements)
			{
				if(HasMetRequirements)
				{
					MoveElements();
				}
				else
				{
					++m_CurrentRequireCounter;
				}
			}
			else
			{
				MoveElements();
			}
		}

		// Moves the current element if needed to the next text box
		private void MoveElements()
		{
			m_MoveEvent.Invoke();
			m_MovetoPosition += m_MovementIncrease;

			// Because of the pre-increment, destruction is scheduled after m_Elements + 1 moves.
			// With the default of 3, the fourth move destroys the object 3 s later.
			if((++m_CurrentIndex) > m_Elements)
			{
				Destroy(gameObject, 3f);
			}
		}

		/// <summary>
		/// Gets a boolean if the requirements to incremenet the next box have been met
		/// </summary>
		/// <value><c>true</c> if has met requirements; otherwise, <c>false</c>.</value>
		private bool HasMetRequirements
		{
			get { return (m_CurrentRequireCounter >= m_InitialRequirementsCounter);	}
		}
	}
}
