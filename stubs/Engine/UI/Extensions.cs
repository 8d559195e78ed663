// Stand-in for the UnityEngine.UI.Extensions toggles and ScrollRect helper: ExtensionsToggle (a toggle that belongs to
// an ExtensionsToggleGroup through Group, set with Set), ExtensionsToggleGroup (keeps one toggle on; lists its
// inactive toggles) and ScrollRect.ScrollToTop().
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public class ExtensionsToggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private ExtensionsToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get { return m_IsOn; } }

        /// <summary>The group this toggle belongs to; joining a group with this toggle on turns the group's others off.</summary>
        public ExtensionsToggleGroup Group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                Register();
            }
        }

        public void Set(bool _value) { Set(_value, true); }

        /// <summary>Sets isOn; a group keeps one toggle on, and turning one on turns the others off.</summary>
        public void Set(bool _value, bool _sendCallback)
        {
            if (m_IsOn == _value) return;
            m_IsOn = _value;
            if (m_Group != null && IsActive())
            {
                if (m_IsOn || !m_Group.AnyTogglesOn())
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, _sendCallback);
                }
            }
            if (_sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        /// <summary>A click: flips isOn when the toggle is active and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData _eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            Set(!m_IsOn, true);
        }

        private void Register()
        {
            if (m_Group == null || !IsActive()) return;
            m_Group.RegisterToggle(this);
            if (m_IsOn) m_Group.NotifyToggleOn(this, true);
        }

        protected virtual void OnEnable() { Register(); }

        protected virtual void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
        }
    }

    public class ExtensionsToggleGroup : UIBehaviour
    {
        private readonly List<ExtensionsToggle> m_Toggles = new List<ExtensionsToggle>();

        internal void RegisterToggle(ExtensionsToggle _toggle)
        {
            if (!m_Toggles.Contains(_toggle)) m_Toggles.Add(_toggle);
        }

        internal void UnregisterToggle(ExtensionsToggle _toggle) { m_Toggles.Remove(_toggle); }

        internal bool AnyTogglesOn() { return m_Toggles.Any(_toggle => _toggle.isOn); }

        /// <summary>Turns every other toggle of the group off.</summary>
        internal void NotifyToggleOn(ExtensionsToggle _toggle, bool _sendCallback)
        {
            foreach (ExtensionsToggle other in m_Toggles.ToArray())
            {
                if (other != _toggle) other.Set(false, _sendCallback);
            }
        }

        /// <summary>The group's toggles that are off.</summary>
        public IEnumerable<ExtensionsToggle> InactiveToggles() { return m_Toggles.Where(_toggle => !_toggle.isOn); }
    }

    public static class ScrollRectExtensions
    {
        /// <summary>Scrolls to the top of the content.</summary>
        public static void ScrollToTop(this ScrollRect _scrollRect) { _scrollRect.normalizedPosition = new Vector2(0f, 1f); }
    }
}
