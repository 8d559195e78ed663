using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {

        /// <summary>Audio controllers (boot scene).</summary>
        private void BuildAudio(Transform _root)
        {
            GameObject ui = Child(_root, "UIAudioController");
            foreach (System.Type type in new[] { typeof(FMODUnity.StudioEventEmitter), typeof(FMODUnity.StudioEventEmitter), typeof(Wellatec.Core.Audio.UIAudioController) }) ui.AddComponent(type);
        }
    }
}
