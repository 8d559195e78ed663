// Stand-in for the engine's UnityEngine.UI InputField: holds the text, fires onValueChanged when the text changes and
// onEndEdit when an edit ends (DeactivateInputField); an edit starts with ActivateInputField.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private bool m_Focused;

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } }

        public string text { get { return m_Text; } set { SetText(value, true); } }

        public void SetTextWithoutNotify(string _input) { SetText(_input, false); }

        private void SetText(string _value, bool _sendCallback)
        {
            string value = _value ?? string.Empty;
            if (m_Text == value) return;
            m_Text = value;
            if (_sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        /// <summary>Starts an edit when the field is active and interactable.</summary>
        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable()) m_Focused = true;
        }

        /// <summary>Ends the edit in progress and fires onEndEdit with the text.</summary>
        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }
    }
}
