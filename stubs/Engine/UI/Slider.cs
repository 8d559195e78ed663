// Stand-in for the engine's UnityEngine.UI Slider: a value kept inside minValue..maxValue, firing
// onValueChanged when it changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get { return m_OnValueChanged; } }

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }

        public float value { get { return m_Value; } set { Set(value, true); } }

        public void SetValueWithoutNotify(float _input) { Set(_input, false); }

        private void Set(float _input, bool _sendCallback)
        {
            // The engine's Slider can round the clamped value to whole numbers; this stub has no
            // wholeNumbers option and never rounds.
            float clamped = Mathf.Clamp(_input, m_MinValue, m_MaxValue);
            if (m_Value == clamped) return;
            m_Value = clamped;
            if (_sendCallback) m_OnValueChanged.Invoke(clamped);
        }
    }
}
