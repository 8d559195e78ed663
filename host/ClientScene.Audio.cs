using FMODUnity;
using UnityEngine;
using Wellatec.Ardent.CK.ViewModels;
using Wellatec.Core.Audio;
using Wellatec.Core.Audio.Utils;

namespace Host
{
    public partial class ClientScene
    {
        public AudioSettingsController audioSettings;
        public UIAudioController uiAudio;
        public AmbienceController ambience;

        /// <summary>Audio controllers (boot scene): the UI sounds' click and loading emitters (in that order) and a
        /// fire emitter, the bus settings, the ambience emitter with its parameter trigger, and the debug checkers.</summary>
        private void BuildAudio(Transform _root)
        {
            GameObject audio = Child(_root, "Audio");
            audioSettings = audio.AddComponent<AudioSettingsController>();
            audio.AddComponent<LoadedBankChecker>();

            GameObject ui = Child(audio.transform, "UIAudioController");
            ui.AddComponent<StudioEventEmitter>();
            ui.AddComponent<StudioEventEmitter>();
            uiAudio = ui.AddComponent<UIAudioController>();
            GameObject fire = Child(ui.transform, "FireEmitter");
            Set(uiAudio, "m_fireEmitter", fire.AddComponent<StudioEventEmitter>());
            fire.AddComponent<EmitterPlayingChecker>();

            GameObject ambienceObject = Child(audio.transform, "AmbienceController");
            ambienceObject.AddComponent<StudioEventEmitter>();
            ambienceObject.AddComponent<StudioParameterTrigger>();
            ambience = ambienceObject.AddComponent<AmbienceController>();
        }

        /// <summary>The encounter editor's ambience preview window (called from BuildEncounters).</summary>
        private void BuildAmbiencePreview(EncounterManager _encounters)
        {
            Set(_encounters, "m_ambiencePreviewWindowScheme", Window<AmbiencePreviewPopupVM>("AmbiencePreviewPopup"));
        }
    }
}
