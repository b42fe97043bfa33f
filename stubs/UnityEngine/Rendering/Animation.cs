// Stand-in for Unity 4's legacy Animation: clips and states with real timing on the frame loop (no curves are applied). Written for this project.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
            wrapMode = clip.wrapMode;
        }

        public AnimationClip clip { get; private set; }
        public string name { get; private set; }
        public bool enabled { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip.length; } }

        public float normalizedTime
        {
            get { return length > 0 ? time / length : 0; }
            set { time = value * length; }
        }

        internal void Advance(float dt, WrapMode fallback)
        {
            time += dt * speed;
            WrapMode mode = wrapMode == WrapMode.Default ? fallback : wrapMode;
            if (time < length || mode == WrapMode.ClampForever)
            {
                return;
            }
            // PingPong wraps like Loop here. Unity plays it back and forth, so its time runs
            // backward on alternate passes.
            if ((mode == WrapMode.Loop || mode == WrapMode.PingPong) && length > 0)
            {
                time %= length;
                return;
            }
            enabled = false;
            time = 0;
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        static readonly List<Animation> all = new List<Animation>();
        // Clips and their names are what a copy keeps; play states are rebuilt from them.
        List<AnimationClip> clips = new List<AnimationClip>();
        List<string> names = new List<string>();
        Dictionary<string, AnimationState> stateCache = new Dictionary<string, AnimationState>();

        List<AnimationState> states
        {
            get
            {
                List<AnimationState> list = new List<AnimationState>();
                for (int i = 0; i < names.Count; i++)
                {
                    if (!stateCache.TryGetValue(names[i], out AnimationState s) || s.clip != clips[i])
                    {
                        stateCache[names[i]] = s = new AnimationState(clips[i], names[i]);
                    }
                    list.Add(s);
                }
                return list;
            }
        }

        static Animation()
        {
            Engine.FrameTick += dt =>
            {
                foreach (Animation a in all.ToArray())
                {
                    if (a.destroyed)
                    {
                        all.Remove(a);
                    }
                    else if (a.enabled && a.gameObject.activeInHierarchy)
                    {
                        a.states.ForEach(s => { if (s.enabled) s.Advance(dt, a.wrapMode); });
                    }
                }
            };
        }

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool isPlaying { get { return states.Exists(s => s.enabled); } }

        public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

        public void AddClip(AnimationClip clip, string newName)
        {
            int i = names.IndexOf(newName);
            if (i >= 0)
            {
                clips[i] = clip;
            }
            else
            {
                names.Add(newName);
                clips.Add(clip);
            }
            if (this.clip == null)
            {
                this.clip = clip;
            }
        }

        public IEnumerator GetEnumerator() { return states.GetEnumerator(); }

        public AnimationClip GetClip(string name) { return this[name]?.clip; }
        public int GetClipCount() { return names.Count; }
        public bool IsPlaying(string name) { return this[name] != null && this[name].enabled; }

        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        // Starts the named state from where it is, stopping the others (Unity's default StopSameLayer).
        public bool Play(string name)
        {
            AnimationState state = this[name];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
                return false;
            }
            states.ForEach(s => { if (s != state) { s.enabled = false; s.time = 0; } });
            state.enabled = true;
            // Only an Animation that has been played at least once is advanced by the frame tick.
            // Unity plays a state as soon as it is enabled, but here a state enabled by hand on a
            // never-played Animation keeps its time still.
            if (!all.Contains(this))
            {
                all.Add(this);
            }
            return true;
        }

        public void Stop()
        {
            states.ForEach(s => { s.enabled = false; s.time = 0; });
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null)
            {
                s.enabled = false;
                s.time = 0;
            }
        }

        public void Rewind(string name)
        {
            AnimationState s = this[name];
            if (s != null)
            {
                s.time = 0;
            }
        }
    }
}
