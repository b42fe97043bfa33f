// Stand-in for Unity 4's ParticleSystem: settings held, play state kept on the frame loop, no particles drawn. Written for this project.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        static readonly List<ParticleSystem> playing = new List<ParticleSystem>();

        static ParticleSystem()
        {
            Engine.FrameTick += dt =>
            {
                foreach (ParticleSystem p in playing.ToArray())
                {
                    p.Advance(dt);
                }
            };
        }

        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public float emissionRate { get; set; } = 10f;
        public Color startColor { get; set; } = Color.white;
        public float time { get; set; }
        public bool isPlaying { get { return playing.Contains(this); } }
        public int particleCount { get; private set; }

        void Advance(float dt)
        {
            if (destroyed)
            {
                playing.Remove(this);
                return;
            }
            time += dt;
            if (time >= duration)
            {
                if (loop)
                {
                    time %= duration;
                }
                else
                {
                    Stop();
                }
            }
        }

        public void Play()
        {
            if (!playing.Contains(this))
            {
                playing.Add(this);
            }
        }

        public void Stop()
        {
            playing.Remove(this);
            time = 0;
        }

        /// <summary>
        /// Only adds to a count that nothing but Clear lowers, whereas in Unity particles expire
        /// and particleCount falls on its own.
        /// </summary>
        public void Emit(int count) { particleCount += count; }

        public void Clear() { particleCount = 0; }
    }
}
