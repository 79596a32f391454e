// Stand-in for the Unity engine (which these machines cannot run): sound clips and sources that
// keep time through the host's sound clock. Nothing is heard: there is no sound device.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic, Linear, Custom
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// This stub keeps only the name and a length of lengthSamples / frequency, with no sample
        /// data; Unity's created clip holds the samples.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }

        public bool LoadAudioData()
        {
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> sources = new List<AudioSource>();

        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float maxDistance = 500;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        private float sourceVolume = 1;
        [NonSerialized]
        public float time;
        [NonSerialized]
        private bool playing;
        [NonSerialized]
        private bool paused;

        public float volume
        {
            get { return sourceVolume; }
            set { sourceVolume = Mathf.Clamp(value, 0, 1); }
        }

        public bool isPlaying { get { return playing && !paused; } }

        public void Play()
        {
            if (clip == null || !enabled || !gameObject.activeInHierarchy)
            {
                return;
            }
            playing = true;
            paused = false;
            time = 0;
            if (!sources.Contains(this))
            {
                sources.Add(this);
            }
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            time = 0;
            sources.Remove(this);
        }

        public void Pause()
        {
            paused = playing;
        }

        public void UnPause()
        {
            paused = false;
        }

        internal override void EngineEnable()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        internal override void EngineDisable()
        {
            Stop();
        }

        // Advances each playing source; at the clip's end a loop wraps and any other stops.
        internal static void Clock(float deltaTime)
        {
            foreach (AudioSource source in sources.ToArray())
            {
                if (source.destroyed)
                {
                    sources.Remove(source);
                    continue;
                }
                if (!source.isPlaying || !source.gameObject.activeInHierarchy)
                {
                    continue;
                }
                // Playback here advances only by the frame delta the host passes, and no sound is
                // produced; in Unity the audio system plays the clip and advances time on its own
                // clock.
                source.time += deltaTime;
                if (source.time >= source.clip.length)
                {
                    if (source.loop && source.clip.length > 0)
                    {
                        source.time %= source.clip.length;
                    }
                    else
                    {
                        source.Stop();
                    }
                }
            }
        }
    }
}

namespace UnityEngine.Audio
{
    // Present only so that the game's using of this namespace resolves.
    public sealed class AudioMixer : Object
    {
    }
}
