// Stand-in for the engine's UnityEngine.EventSystems.EventTrigger: a list of entries, each calling its callback when
// the component receives the event of its type.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    /// <summary>The event an EventTrigger entry answers (engine numbering).</summary>
    public enum EventTriggerType
    {
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        BeginDrag = 13
    }

    /// <summary>
    /// Only four of the engine's event types are defined and handled here, so unlike the engine's
    /// EventTrigger no entry can answer PointerEnter, PointerClick, Drag, Drop or the others.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerDown;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> m_Delegates = new List<Entry>();

        public List<Entry> triggers { get { return m_Delegates; } }

        private void Execute(EventTriggerType _id, BaseEventData _eventData)
        {
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry.eventID == _id) entry.callback?.Invoke(_eventData);
            }
        }

        public virtual void OnPointerExit(PointerEventData _eventData) { Execute(EventTriggerType.PointerExit, _eventData); }
        public virtual void OnPointerDown(PointerEventData _eventData) { Execute(EventTriggerType.PointerDown, _eventData); }
        public virtual void OnPointerUp(PointerEventData _eventData) { Execute(EventTriggerType.PointerUp, _eventData); }
        public virtual void OnBeginDrag(PointerEventData _eventData) { Execute(EventTriggerType.BeginDrag, _eventData); }
    }
}
