/*
 * Stores the game master's and the player's mute choices for the FMOD global and personal buses in
 * PlayerPrefs and applies them to those buses. A single instance registers itself in Awake.
 * GetBuses must run before the toggle and volume methods; until it does, the bus fields hold their
 * default values. ToggleBusesEnabledOnSessionStart reads the stored flags for the chosen role and
 * passes them to the toggle methods, which mute the bus and write the flag back through
 * SetBusEnabled. The UI volume is persisted, while the UI on/off flag lives only in memory.
 */
using FMODUnity;
using FMOD.Studio;
using UnityEngine;

namespace Wellatec.Core.Audio
{
    public class AudioSettingsController : MonoBehaviour
    {
        // Singleton instance.
        public static AudioSettingsController Instance { get; private set; }

        /// <summary>
        /// Bus paths that GetBuses resolves through RuntimeManager.GetBus.
        /// </summary>
        private const string GlobalBusString = "bus:/Global";
        private const string PersonalBusString = "bus:/Personal";
        private const string UISoundsBusString = "bus:/UI";
        private Bus globalBus;
        private Bus personalBus;
        private Bus uiSoundsBus;

        /// <summary>
        /// Each flag is stored as an int under a key equal to its property name, and a missing key
        /// reads as 1, so every bus starts enabled on a fresh install; only SetBusEnabled writes
        /// these.
        /// </summary>
        public bool gmGlobalBusEnabled
        {
            get
            {
                if (PlayerPrefs.GetInt("gmGlobalBusEnabled", 1) == 1) { return true; }
                else { return false; }
            }
            private set => PlayerPrefs.SetInt("gmGlobalBusEnabled", value ? 1 : 0);
        }
        public bool gmPersonalBusEnabled
        {
            get
            {
                if (PlayerPrefs.GetInt("gmPersonalBusEnabled", 1) == 1) { return true; }
                else { return false; }
            }
            private set => PlayerPrefs.SetInt("gmPersonalBusEnabled", value ? 1 : 0);
        }
        public bool gmUISoundsBusEnabled
        {
            get
            {
                if (PlayerPrefs.GetInt("gmUISoundsBusEnabled", 1) == 1) { return true; }
                else { return false; }
            }
            private set => PlayerPrefs.SetInt("gmUISoundsBusEnabled", value ? 1 : 0);
        }
        public bool playerGlobalBusEnabled
        {
            get
            {
                if (PlayerPrefs.GetInt("playerGlobalBusEnabled", 1) == 1) { return true; }
                else { return false; }
            }
            private set => PlayerPrefs.SetInt("playerGlobalBusEnabled", value ? 1 : 0);
        }
        public bool playerPersonalBusEnabled
        {
            get
            {
                if (PlayerPrefs.GetInt("playerPersonalBusEnabled", 1) == 1) { return true; }
                else { return false; }
            }
            private set => PlayerPrefs.SetInt("playerPersonalBusEnabled", value ? 1 : 0);
        }
        public bool playerUISoundsBusEnabled
        {
            get
            {
                if (PlayerPrefs.GetInt("playerUISoundsBusEnabled", 1) == 1) { return true; }
                else { return false; }
            }
            private set => PlayerPrefs.SetInt("playerUISoundsBusEnabled", value ? 1 : 0);
        }

        /// <summary>
        /// Not persisted: it is false on each run until ToggleUISoundsEnabled(true) is called, and
        /// while it is false UIAudioController plays no UI sound at all.
        /// </summary>
        public bool uiSoundsEnabled { get; private set; }
        /// <summary>
        /// Persisted with a default of 1f; ChangeUISoundsBusVolume is the only writer.
        /// </summary>
        public float uiSoundsVolume
        {
            get => PlayerPrefs.GetFloat("uiSoundsVolume", 1f);
            private set => PlayerPrefs.SetFloat("uiSoundsVolume", value);
        }

        /// <summary>
        /// The first instance wins; a later one destroys only this component, not its GameObject.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else Destroy(this);
        }

        public void GetBuses()
        {
            globalBus = RuntimeManager.GetBus(GlobalBusString);
            personalBus = RuntimeManager.GetBus(PersonalBusString);
            uiSoundsBus = RuntimeManager.GetBus(UISoundsBusString);
        }

        /// <summary>
        /// Only writes the preference and never touches a bus; enum values without a case are
        /// ignored.
        /// </summary>
        public void SetBusEnabled(BusType _busType, bool _value)
        {
            switch (_busType)
            {
                case BusType.e_gmGlobal:
                    gmGlobalBusEnabled = _value;
                    break;
                case BusType.e_gmPersonal:
                    gmPersonalBusEnabled = _value;
                    break;
                case BusType.e_playerGlobal:
                    playerGlobalBusEnabled = _value;
                    break;
                case BusType.e_playerPersonal:
                    playerPersonalBusEnabled = _value;
                    break;
                case BusType.e_gmUI:
                    gmUISoundsBusEnabled = _value;
                    break;
                case BusType.e_playerUI:
                    playerUISoundsBusEnabled = _value;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// For example, with _gm true and gmGlobalBusEnabled stored as 0, the global bus is muted
        /// and 0 is written back; the UI bus is not touched here.
        /// </summary>
        public void ToggleBusesEnabledOnSessionStart(bool _gm)
        {
            if (_gm)
            {
                ToggleGlobalBusEnabled(gmGlobalBusEnabled, _gm);
                TogglePersonalBusEnabled(gmPersonalBusEnabled, _gm);
            }
            else
            {
                ToggleGlobalBusEnabled(playerGlobalBusEnabled, _gm);
                TogglePersonalBusEnabled(playerPersonalBusEnabled, _gm);
            }
        }

        /// <summary>
        /// Mute is the inverse of _enable, and the flag is saved under the role's key; (false,
        /// false) mutes the global bus and stores playerGlobalBusEnabled as 0.
        /// </summary>
        public void ToggleGlobalBusEnabled(bool _enable, bool _gm)
        {
            globalBus.setMute(!_enable);
            SetBusEnabled(_gm ? BusType.e_gmGlobal : BusType.e_playerGlobal, _enable);
        }

        public void TogglePersonalBusEnabled(bool _enable, bool _gm)
        {
            personalBus.setMute(!_enable);
            SetBusEnabled(_gm ? BusType.e_gmPersonal : BusType.e_playerPersonal, _enable);
        }

        /// <summary>
        /// The value is saved exactly as given, with no clamping.
        /// </summary>
        public void ChangeUISoundsBusVolume(float _volume)
        {
            uiSoundsBus.setVolume(_volume);
            uiSoundsVolume = _volume;
        }
        /// <summary>
        /// Changes only the in-memory gate that UIAudioController checks; the UI bus itself is not
        /// muted.
        /// </summary>
        public void ToggleUISoundsEnabled(bool _enable)
        {
            uiSoundsEnabled = _enable;
        }
    }
}
