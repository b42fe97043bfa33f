// Stand-in for HOTween (Holoville.HOTween): creates, kills and advances tweens. A hidden GameObject's
// Update drives them by Time.deltaTime; it is recreated when gone (e.g. after Engine.Reset). Written for this project.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Holoville.HOTween
{
    public static class HOTween
    {
        static readonly List<ABSTweenComponent> Tweens = new List<ABSTweenComponent>();
        static HOTweenDriver _driver;
        internal static bool OverwriteManager;

        /// <summary>
        /// All three flags are ignored in this stub and the driver object is always kept across
        /// scene loads, whereas HOTween makes its instance permanent only when permanentInstance is
        /// true.
        /// </summary>
        public static void Init(bool permanentInstance, bool renameInstanceToCountTweens, bool allowEditor)
        {
            EnsureDriver();
        }

        // The argument is HOTween's logWarnings flag; calling this turns the manager on.
        public static void EnableOverwriteManager(bool logWarnings)
        {
            // logWarnings is ignored, so this stub never logs overwrite warnings, whereas HOTween
            // logs them when it is true.
            OverwriteManager = true;
        }

        public static Tweener To(object target, float duration, TweenParms parms)
        {
            Tweener tween = new Tweener(target, duration, parms);
            Add(tween);
            return tween;
        }

        public static void Kill(object target)
        {
            foreach (ABSTweenComponent t in Tweens)
            {
                if (t is Tweener w && ReferenceEquals(w.Target, target))
                {
                    w.Killed = true;
                }
            }
            Tweens.RemoveAll(t => t.Killed);
        }

        public static void Kill()
        {
            foreach (ABSTweenComponent t in Tweens)
            {
                t.Killed = true;
            }
            Tweens.Clear();
        }

        internal static void Add(ABSTweenComponent tween)
        {
            EnsureDriver();
            Tweens.Add(tween);
        }

        internal static void Remove(ABSTweenComponent tween)
        {
            Tweens.Remove(tween);
        }

        // A starting tweener takes its properties away from running tweeners on the same target.
        internal static void Overwrite(Tweener tween)
        {
            foreach (Tweener other in Tweens.OfType<Tweener>())
            {
                if (other != tween && !other.Killed && other.Props != null && ReferenceEquals(other.Target, tween.Target))
                {
                    other.Props.RemoveAll(p => tween.Props.Any(q => q.Name == p.Name));
                    other.Killed = other.Props.Count == 0;
                }
            }
        }

        static void EnsureDriver()
        {
            if (_driver != null)
            {
                return;
            }
            if (!ReferenceEquals(_driver, null))
            {
                Tweens.Clear();
            }
            GameObject go = new GameObject("HOTween");
            Object.DontDestroyOnLoad(go);
            _driver = go.AddComponent<HOTweenDriver>();
        }

        internal static void Update(float dt)
        {
            foreach (ABSTweenComponent t in Tweens.ToArray())
            {
                if (t.Killed)
                {
                    continue;
                }
                if (t.TargetGone)
                {
                    t.Killed = true;
                }
                else
                {
                    t.Advance(dt);
                }
            }
            Tweens.RemoveAll(t => t.Killed);
        }
    }

    class HOTweenDriver : MonoBehaviour
    {
        void Update()
        {
            HOTween.Update(Time.deltaTime);
        }
    }
}
