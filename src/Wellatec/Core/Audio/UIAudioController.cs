/*
 * Plays FMOD UI sound events through StudioEventEmitter components on the same GameObject. Awake
 * registers the singleton and picks the emitters by component order: the first handles clicks and
 * other short sounds, and the second handles the loading sound, while the fire emitter is assigned
 * in the inspector. PlayUISound maps a UISounds value to an event path through GetEventString,
 * then swaps that event onto the chosen emitter and plays it. All playback except stopping is
 * gated on AudioSettingsController.Instance.uiSoundsEnabled, so that controller must exist before
 * any sound is requested.
 */
using UnityEngine;
using FMODUnity;

namespace Wellatec.Core.Audio
{
    /// <summary>
    /// This guarantees one emitter only; the loading sound needs a second one added by hand.
    /// </summary>
    [RequireComponent(typeof(StudioEventEmitter))]
    public class UIAudioController : MonoBehaviour
    {
        public static UIAudioController Instance { get; private set; }

        /// <summary>
        /// The order of the components on the GameObject decides which emitter becomes the click
        /// emitter and which becomes the loading emitter.
        /// </summary>
        StudioEventEmitter[] m_eventEmitter;
        StudioEventEmitter m_clickEmitter;
        StudioEventEmitter m_loadingEmitter;

        [SerializeField] private StudioEventEmitter m_fireEmitter;
        /// <summary>
        /// Several UISounds values map to the same event path, so changing one constant can affect
        /// more than one sound.
        /// </summary>
        const string ConfirmEventString = "event:/!USER/UI_Confirm";
        const string DenyEventString = "event:/!USER/UI_Deny";
        const string StartEventString = "event:/!USER/UI_GenClick";
        const string EndEventString = "event:/!USER/UI_GenClick";
        const string PurchasedEventString = "event:/!USER/UI_GenClick";
        const string InEventString = "event:/!USER/UI_GenClick";
        const string OutEventString = "event:/!USER/UI_GenClick";
        const string MessageSendEventString = "event:/!USER/UI_GenClick";
        const string MessageReceiveEventString = "event:/!USER/UI_GenClick";
        const string HostEventString = "event:/!USER/UI_Confirm";
        const string JoinAsPlayerEventString = "event:/!USER/UI_Confirm";
        const string ScreenshotEventString = "event:/!USER/UI_GenClick";
        const string DiceRollEventString = "event:/!USER/UI_Dice";
        const string LoadingEventString = "event:/!USER/UI_Load";
        const string GenClickEventString = "event:/!USER/UI_GenClick";
        const string FireEventString = "event:/!USER/UI_Fire";

        private void Awake()
        {
            // Singleton pattern
            if (Instance == null) { Instance = this; }
            else Destroy(this);

            // Assign event emitters.
            AssignEventEmitters();
        }
        /// <summary>
        /// A missing emitter is only logged, which leaves the matching field null for later calls.
        /// </summary>
        private void AssignEventEmitters()
        {
            m_eventEmitter = GetComponents<StudioEventEmitter>();
            if (m_eventEmitter.Length == 0 || m_eventEmitter[0] == null)
            {
                Debug.LogError("UIAudioController: Could not find any StudioEventEmitter on " + name + "!");
            }
            else m_clickEmitter = m_eventEmitter[0];
            if (m_eventEmitter.Length < 2 || m_eventEmitter[1] == null)
            {
                Debug.LogError("UIAudioController: Could only find one StudioEventEmitter on " + name + "! More than one required for loading sounds.");
            }
            else m_loadingEmitter = m_eventEmitter[1];
        }
        /// <summary>
        /// The loading sound uses its own emitter and ignores _interruptCurrentSound, so it never
        /// cuts off a click. Otherwise, when the flag is false and a click is still playing, the
        /// request is dropped; when it is true, ChangeEvent replaces the sound that is playing.
        /// </summary>
        public void PlayUISound(UISounds _uiSound, bool _interruptCurrentSound = true)
        {
            if (!CanPlayUISound()) { return; }
            if (_uiSound == UISounds.e_loading)
            {
                TriggerUISound(UISounds.e_loading, m_loadingEmitter);
                return;
            }
            if (!_interruptCurrentSound)
            {
                if (m_clickEmitter.IsPlaying()) { return; }
            }
            TriggerUISound(_uiSound, m_clickEmitter);
        }

        /// <summary>
        /// An unmapped value yields an empty path from GetEventString, so an error is logged and
        /// nothing plays.
        /// </summary>
        private void TriggerUISound(UISounds _uiSound, StudioEventEmitter _eventEmitter)
        {
            string soundString = GetEventString(_uiSound);
            if (!string.IsNullOrEmpty(soundString))
            {
                _eventEmitter.ChangeEvent(soundString);
                _eventEmitter.Play();
            }
            else
            {
                Debug.LogError($"{nameof(UIAudioController)}: TriggerUISound was called without a valid UISound! (Used _uiSound parameter - {_uiSound})");
            }
        }
        /// <summary>
        /// Not gated on uiSoundsEnabled, so a loop started earlier can still be stopped after UI
        /// sounds are turned off.
        /// </summary>
        public void StopLoadingSound()
        {
            if (m_loadingEmitter.IsPlaying())
            {
                Debug.Log("UIAudioController: Stopping loading sound.");
                m_loadingEmitter.Stop();
            }
        }
        /// <summary>
        /// Values with no case return string.Empty, which TriggerUISound treats as invalid.
        /// </summary>
        private string GetEventString(UISounds _uiSound)
        {
            switch (_uiSound)
            {
                case UISounds.e_confirm:
                    return ConfirmEventString;
                case UISounds.e_deny:
                    return DenyEventString;
                case UISounds.e_start:
                    return StartEventString;
                case UISounds.e_end:
                    return EndEventString;
                case UISounds.e_purchased:
                    return PurchasedEventString;
                case UISounds.e_in:
                    return InEventString;
                case UISounds.e_out:
                    return OutEventString;
                case UISounds.e_messageSend:
                    return MessageSendEventString;
                case UISounds.e_messageReceive:
                    return MessageReceiveEventString;
                case UISounds.e_host:
                    return HostEventString;
                case UISounds.e_joinAsPlayer:
                    return JoinAsPlayerEventString;
                case UISounds.e_screenshot:
                    return ScreenshotEventString;
                case UISounds.e_diceRoll:
                    return DiceRollEventString;
                case UISounds.e_loading:
                    return LoadingEventString;
                case UISounds.e_genClick:
                    return GenClickEventString;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reads the settings singleton directly, so it throws a NullReferenceException if no
        /// AudioSettingsController has run Awake yet.
        /// </summary>
        private bool CanPlayUISound()
        {
            return AudioSettingsController.Instance.uiSoundsEnabled;
        }

        /// <summary>
        /// The guards mean a running fire loop is not restarted; the event is set through the Event
        /// field here instead of ChangeEvent.
        /// </summary>
        public void StartFireEmitter()
        {
            if (m_fireEmitter == null) { return; }
            if (!CanPlayUISound()) { return; }
            if (m_fireEmitter.IsPlaying()) { return; }
            m_fireEmitter.Event = FireEventString;
            m_fireEmitter.Play();
        }
        /// <summary>
        /// Stopping ignores the UI-sound setting, so the fire loop can always be silenced.
        /// </summary>
        public void StopFireEmitter()
        {
            if (m_fireEmitter == null) { return; }
            m_fireEmitter.Stop();
        }
    }
}
