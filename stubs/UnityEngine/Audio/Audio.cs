// Stand-in for Unity 4's audio: clips are named lengths; a source's playback position advances in real time
// with its pitch on the frame loop and stops at the clip's end unless looping. Nothing is heard. Written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22 }

    public sealed class AudioClip : Object
    {
        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; private set; }
    }

    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> active = new List<AudioSource>();
        static float lastReal;
        AudioClip playingClip;
        float volumeValue = 1f;
        [NonSerialized] float delay;
        [NonSerialized] bool playing;

        static AudioSource()
        {
            // Playback positions move once per Engine frame, by the real time elapsed since the
            // last tick, rather than continuously as Unity's audio does.
            Engine.FrameTick += _ =>
            {
                float real = Time.realtimeSinceStartup;
                float dt = real > lastReal ? real - lastReal : 0f;
                lastReal = real;
                foreach (AudioSource s in active.ToArray())
                {
                    s.Advance(dt);
                }
            };
        }

        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }

        public float volume
        {
            get { return volumeValue; }
            set { volumeValue = Mathf.Clamp01(value); }
        }

        // Changing the clip stops what was playing.
        public AudioClip clip
        {
            get { return playingClip; }
            set
            {
                if (!ReferenceEquals(value, playingClip))
                {
                    Halt();
                    time = 0;
                }
                playingClip = value;
            }
        }

        // True from Play/PlayDelayed (delay included) until Stop or the clip's end.
        public bool isPlaying { get { return playing; } }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float seconds)
        {
            if (playingClip == null)
            {
                return;
            }
            if (!enabled || !gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (playing)
            {
                time = 0;
            }
            delay = seconds;
            playing = true;
            if (!active.Contains(this))
            {
                active.Add(this);
            }
        }

        public void Stop()
        {
            Halt();
            time = 0;
        }

        void Halt()
        {
            playing = false;
            active.Remove(this);
        }

        void Advance(float dt)
        {
            // A source that is disabled, deactivated, destroyed or left without a clip is stopped
            // only at the next frame tick, whereas Unity stops a disabled source when it is
            // disabled.
            if (destroyed || playingClip == null || !enabled || !gameObject.activeInHierarchy)
            {
                Stop();
                return;
            }
            if (delay > 0)
            {
                float used = Mathf.Min(delay, dt);
                delay -= used;
                dt -= used;
            }
            time += dt * pitch;
            if (time >= playingClip.length)
            {
                if (loop && playingClip.length > 0)
                {
                    time %= playingClip.length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }
}
