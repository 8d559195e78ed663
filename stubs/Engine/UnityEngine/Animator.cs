// Stand-in for the engine's Animator, RuntimeAnimatorController, AnimationClip and AnimationEvent: state only (the
// parameters, the state asked to play, the speed and the clips with their events); nothing is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private float m_speed = 1f;
        private readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
        public float speed { get { return m_speed; } set { m_speed = value; } }
        public Vector3 rootPosition { get; set; }
        /// <summary>The state last given to Play (null until then, and after Rebind).</summary>
        public string playingState { get; private set; }

        public bool GetBool(string _name) { return m_bools.TryGetValue(_name, out bool value) && value; }
        public void SetBool(string _name, bool _value) { m_bools[_name] = _value; }

        public void Play(string _stateName) { playingState = _stateName; }

        /// <summary>Leaves the recorder's playback mode; the current state keeps playing, as in the engine.</summary>
        public void StopPlayback() { }

        /// <summary>Binds the animated properties again: parameters and the current state go back to their defaults.</summary>
        public void Rebind()
        {
            m_bools.Clear();
            playingState = null;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] m_clips = new AnimationClip[0];

        /// <summary>The clips the controller uses; settable here since the host builds controllers in code.</summary>
        public AnimationClip[] animationClips { get { return m_clips; } set { m_clips = value ?? new AnimationClip[0]; } }
    }

    public class AnimationClip : Object
    {
        [SerializeField] private List<AnimationEvent> m_events = new List<AnimationEvent>();

        /// <summary>A copy of the clip's events, in time order.</summary>
        public AnimationEvent[] events { get { return m_events.ToArray(); } }

        public void AddEvent(AnimationEvent _event)
        {
            int at = m_events.FindIndex(_e => _e.time > _event.time);
            m_events.Insert(at < 0 ? m_events.Count : at, _event);
        }
    }

    [Serializable]
    public sealed class AnimationEvent
    {
        public string functionName = string.Empty;
        public float time;
        public string stringParameter = string.Empty;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }
}
