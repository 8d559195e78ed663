/*
 * Logs once at start whether a StudioEventEmitter on the same GameObject is playing, or that none
 * is attached.
 */
using FMODUnity;
using UnityEngine;

namespace Wellatec.Core.Audio.Utils
{
    public class EmitterPlayingChecker : MonoBehaviour
    {
        private void Start()
        {
            StudioEventEmitter emitter = GetComponent<StudioEventEmitter>();
            if (emitter != null) { Debug.Log("EmitterPlayingChecker: Event emitter on " + name + " " + (emitter.IsPlaying() ? "is" : "is not") + " playing.");}
            else { Debug.Log("EmitterPlayingChecker: Could not find event emitter on " + name + ".");}
        }
    }
}
