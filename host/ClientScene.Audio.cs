using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {

        /// <summary>Audio controllers (boot scene).</summary>
        private void BuildAudio(Transform _root)
        {
            GameObject uiAudio = Child(_root, "UIAudioController");
            uiAudio.AddComponent<FMODUnity.StudioEventEmitter>(); uiAudio.AddComponent<FMODUnity.StudioEventEmitter>(); uiAudio.AddComponent<Wellatec.Core.Audio.UIAudioController>();
        }
    }
}
