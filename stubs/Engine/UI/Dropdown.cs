// Stand-in for the engine's UnityEngine.UI Dropdown: a list of options and the chosen index, kept inside the list and
// firing onValueChanged when it changes.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData(string _text) { m_Text = _text; }

            public string text { get { return m_Text; } set { m_Text = value; } }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get { return m_Options; } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } }

        /// <summary>The chosen option's index; a change (kept inside the options) fires onValueChanged.</summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Math.Max(0, Math.Min(value, m_Options.Count - 1));
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>Removes every option; the value goes back to 0 without an event.</summary>
        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<string> _options)
        {
            foreach (string option in _options) m_Options.Add(new OptionData(option));
        }
    }
}
