// Stand-in for the Unity engine (not Unity): audio sources print each sound they play, the way a speaker would make it heard.
using System;
using System.Globalization;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;
        public float spatialBlend;
        public float volume = 1f;
        public float pitch = 1f;
        public AudioClip clip;
        public bool loop;

        public void PlayOneShot(AudioClip oneShot) => Sound(oneShot, "once");

        public void Play() => Sound(clip, loop ? "loop" : "once");

        void Sound(AudioClip sound, string how) =>
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "♪ {0} ({1}, volume {2:F2})", sound?.name, how, volume * AudioListener.volume));
    }
}
