/*
 * Animates an ember effect for binding. Each frame the ember rotation turns about the z axis at
 * m_emberRotationSpeed per second, and an exactly negated copy is also published. The glow repeats
 * a pulse lasting m_emberLightGlowDuration seconds, using the ember colour's RGB, picked by isGM,
 * with an alpha read from m_emberLightCurve and mapped between the minimum and maximum opacity.
 */
using UnityEngine;
using UnityEngine.Events;
using Wellatec.Core.Audio;
using UnityWeld.Binding;
using FMODUnity;

namespace Wellatec.Core.UI.ViewModels
{
    [Binding]
    public class EmberEffectViewModel : MonoBehaviourViewModel
    {
        [SerializeField] private float m_emberRotationSpeed = -10;
        [SerializeField, Range(0, 1)] private float m_emberLightMinOpacity = 0.2f;
        [SerializeField, Range(0, 1)] private float m_emberLightMaxOpacity = 0.8f;
        [SerializeField] private float m_emberLightGlowDuration = 2;
        private float m_emberLightPulseRestartTime = 0;

        [SerializeField] private Color m_playerColour;
        [SerializeField] private Color m_gmColour;
        [SerializeField] private AnimationCurve m_emberLightCurve;

        private bool m_isGM = false;
        public bool isGM
        {
            set
            {
                emberColour = value ? m_gmColour : m_playerColour;
                m_isGM = value;
            }
            get { return m_isGM; }
        }

        private Vector3 m_emberRotation;
        [Binding]
        public Vector3 emberRotation
        {
            get
            {
                return m_emberRotation;
            }
            private set
            {
                m_emberRotation = value;
                OnPropertyChanged(nameof(emberRotation));
            }
        }

        private Vector3 m_inverseEmberRotation;
        [Binding]
        public Vector3 inverseEmberRotation
        {
            get
            {
                return m_inverseEmberRotation;
            }
            private set
            {
                m_inverseEmberRotation = value;
                OnPropertyChanged(nameof(inverseEmberRotation));
            }
        }

        private Color m_emberColour;
        [Binding]
        public Color emberColour
        {
            get { return m_emberColour; }
            private set
            {
                m_emberColour = value;
                OnPropertyChanged(nameof(emberColour));
            }
        }

        private Color m_emberGlowColour;
        [Binding]
        public Color emberGlowColour
        {
            get { return m_emberGlowColour; }
            private set
            {
                m_emberGlowColour = value;
                OnPropertyChanged(nameof(emberGlowColour));
            }
        }

        private void Awake()
        {
            // Starts with the GM colour; setting isGM to false switches to the player colour.
            isGM = true;
        }

        /// <summary>
        /// Rotation accumulates with no wrap: at -10 per second, z reaches -600 after a minute.
        /// </summary>
        private void Update()
        {
            // Rotation
            emberRotation = new Vector3(emberRotation.x, emberRotation.y, emberRotation.z + m_emberRotationSpeed * Time.deltaTime);
            inverseEmberRotation = -emberRotation;

            // Glow
            if (m_emberLightPulseRestartTime < Time.timeSinceLevelLoad)
                m_emberLightPulseRestartTime = Time.timeSinceLevelLoad + m_emberLightGlowDuration;
            else
            {
                // When the restart time has passed, the next restart is scheduled one duration
                // ahead and the glow keeps its value for that frame. Otherwise the current cycle
                // began one duration before the restart time.
                float timePassed = Time.timeSinceLevelLoad - (m_emberLightPulseRestartTime - m_emberLightGlowDuration);
                // The denominator reduces to the duration, so the fraction runs from 0 to 1 across
                // a cycle. Example: duration 2, restart at 12 and time 11.5 give 1.5/2 = 0.75.
                float fraction = timePassed / (m_emberLightPulseRestartTime - (m_emberLightPulseRestartTime - m_emberLightGlowDuration));
                float opacityRange = m_emberLightMaxOpacity - m_emberLightMinOpacity;
                // With min 0.2 and max 0.8, a curve value of 0.5 gives 0.5 × 0.6 + 0.2 = 0.5.
                // Curve values outside 0..1 push the opacity outside that range.
                float opacity = (m_emberLightCurve.Evaluate(fraction) * opacityRange) + m_emberLightMinOpacity;
                emberGlowColour = new Color(emberColour.r, emberColour.g, emberColour.b, opacity);
            }
        }
    }
}
