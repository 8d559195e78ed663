// Stand-in for the engine's UnityEngine.EventSystems: UIBehaviour, EventSystem (the current one and the selected
// object), the event data classes and the pointer/drag/drop handler interfaces. No input device: tests and the host
// send an event by calling the handler method (e.g. OnPointerClick) with a PointerEventData.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    /// <summary>Routes UI events; the last one enabled is current, and it holds the selected object.</summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_systems = new List<EventSystem>();
        private GameObject m_currentSelected;

        public static EventSystem current { get { return s_systems.Count > 0 ? s_systems[s_systems.Count - 1] : null; } }

        public GameObject currentSelectedGameObject { get { return m_currentSelected; } }

        public void SetSelectedGameObject(GameObject _selected) { m_currentSelected = _selected; }

        protected virtual void OnEnable() { s_systems.Add(this); }
        protected virtual void OnDisable() { s_systems.Remove(this); }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem _eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem _eventSystem) : base(_eventSystem) { }

        /// <summary>Pointer movement since the last event.</summary>
        public Vector2 delta { get; set; }
        /// <summary>The object being dragged.</summary>
        public GameObject pointerDrag { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData _eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData _eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData _eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData _eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData _eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData _eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData _eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData _eventData); }
}
