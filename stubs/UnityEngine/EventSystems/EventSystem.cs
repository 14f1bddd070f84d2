// Stand-in for Unity's EventSystems pointer events (plain: the host says which object the pointer enters or leaves); see README.md.
using System;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class BaseEventData
    {
        /// <summary>
        /// This stub ignores the event system argument. Unity stores it so the event can reach the
        /// system's input module and selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public GameObject pointerEnter { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        protected virtual void OnEnable()
        {
            if (current == null)
            {
                current = this;
            }
        }

        // Host side: the pointer enters / leaves a UI object.
        public static void PointerEnter(GameObject go)
        {
            Send<IPointerEnterHandler>(go, (h, d) => h.OnPointerEnter(d));
        }

        public static void PointerExit(GameObject go)
        {
            Send<IPointerExitHandler>(go, (h, d) => h.OnPointerExit(d));
        }

        private static void Send<T>(GameObject go, Action<T, PointerEventData> call)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return;
            }
            PointerEventData data = new PointerEventData(current) { position = Input.mousePosition, pointerEnter = go };
            foreach (T handler in go.GetComponents<T>())
            {
                Behaviour b = handler as Behaviour;
                if (b != null && !b.isActiveAndEnabled)
                {
                    continue;
                }
                try
                {
                    call(handler, data);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
