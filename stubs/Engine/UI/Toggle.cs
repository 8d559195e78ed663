// Stand-in for the engine's UnityEngine.UI Toggle: holds isOn, fires onValueChanged when it changes, flips on a click.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

        public void SetIsOnWithoutNotify(bool _value) { Set(_value, false); }

        private void Set(bool _value, bool _sendCallback)
        {
            if (m_IsOn == _value) return;
            m_IsOn = _value;
            if (_sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        /// <summary>A click: flips isOn when the toggle is active and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData _eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }
}
