// Stand-in for Unity's audio (UnityEngine AudioSource/AudioClip/AudioListener and UnityEngine.Audio
// mixers): nothing is heard; sources only track their clip, volume, pitch and playing state.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip() { }
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;
        [SerializeField] private float m_Volume = 1f;
        private bool playing;

        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool isPlaying => playing;
        public void Play() => playing = true;
        public void Pause() => playing = false;
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        public AudioMixer() { }
        public AudioMixer(string name) { this.name = name; }
        /// <summary>
        /// SetFloat here accepts any name and always returns true; Unity returns false for a
        /// parameter the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
        public AudioMixerGroup() { }
        public AudioMixerGroup(string name, AudioMixer mixer) { this.name = name; audioMixer = mixer; }
    }
}
