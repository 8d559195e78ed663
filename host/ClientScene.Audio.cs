using FMODUnity;
using UnityEngine;
using Wellatec.Core.Audio;

namespace Host
{
    public partial class ClientScene
    {

        /// <summary>Audio controllers (boot scene).</summary>
        private void BuildAudio(Transform _root)
        {
            // The bus settings and the UI sounds' click and loading emitters (the downloads' loading overlay stops its sound).
            GameObject audio = Child(_root, "Audio");
            audio.AddComponent<AudioSettingsController>();
            GameObject ui = Child(audio.transform, "UIAudioController");
            ui.AddComponent<StudioEventEmitter>();
            ui.AddComponent<StudioEventEmitter>();
            ui.AddComponent<UIAudioController>();
        }
    }
}
