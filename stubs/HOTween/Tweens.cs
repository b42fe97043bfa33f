// Stand-in for HOTween's tweens: Tweener (animates named fields/properties of a target) and Sequence
// (tweeners one after another). Both advance on HOTween's frame driver. Written for this project.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Holoville.HOTween.Plugins;
using UnityEngine;

namespace Holoville.HOTween
{
    public abstract class ABSTweenComponent
    {
        public int loops = 1;
        internal LoopType LoopKind;
        internal float Duration;
        internal float DelayLeft;
        internal float Elapsed;
        internal bool Paused;
        internal bool Killed;
        float _position = float.NaN;
        bool _done;

        internal float FullDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : Duration * loops; }
        }

        internal abstract bool TargetGone { get; }

        public void Play()
        {
            Paused = false;
        }

        public void Pause()
        {
            Paused = true;
        }

        public void Kill()
        {
            Killed = true;
        }

        internal void Advance(float dt)
        {
            if (Paused)
            {
                return;
            }
            if (DelayLeft > 0)
            {
                DelayLeft -= dt;
                if (DelayLeft > 0)
                {
                    return;
                }
                dt = -DelayLeft;
            }
            Startup();
            Elapsed += dt;
            if (Elapsed >= FullDuration)
            {
                Killed = true;
            }
            Goto(Elapsed);
        }

        // Moves to a time inside the whole run (all loops), applying values and firing callbacks.
        internal void Goto(float time)
        {
            Startup();
            float full = FullDuration;
            bool done = time >= full;
            float t;
            if (done)
            {
                t = LoopKind == LoopType.Yoyo && loops % 2 == 0 ? 0 : Duration;
            }
            else
            {
                int n = Duration > 0 ? (int)(time / Duration) : 0;
                t = time - n * Duration;
                if (LoopKind == LoopType.Yoyo && n % 2 == 1)
                {
                    t = Duration - t;
                }
            }
            if (t != _position)
            {
                _position = t;
                Apply(t);
            }
            if (done && !_done)
            {
                _done = true;
                Completed();
            }
            _done = done;
        }

        internal virtual void Startup()
        {
        }

        internal abstract void Apply(float t);

        internal virtual void Completed()
        {
        }
    }

    public class Tweener : ABSTweenComponent
    {
        internal readonly object Target;
        internal List<PropTween> Props;
        internal bool InSequence;
        readonly TweenParms _parms;

        internal Tweener(object target, float duration, TweenParms parms)
        {
            Target = target;
            _parms = parms;
            Duration = duration;
            DelayLeft = parms.DelayTime;
            loops = parms.LoopCount;
            LoopKind = parms.LoopKind;
        }

        internal override bool TargetGone
        {
            get { return Target is UnityEngine.Object o ? o == null : Target == null; }
        }

        internal override void Startup()
        {
            if (Props != null)
            {
                return;
            }
            Props = _parms.Props.Select(p => new PropTween(Target, p.Name, p.Value, p.Relative, _parms.EaseKind)).ToList();
            if (_parms.IsSpeedBased)
            {
                Duration = Props.Count > 0 ? Props[0].Distance / Duration : 0;
            }
            if (HOTween.OverwriteManager && !InSequence)
            {
                HOTween.Overwrite(this);
            }
        }

        internal override void Apply(float t)
        {
            float f = Duration > 0 ? t / Duration : 1;
            foreach (PropTween p in Props)
            {
                p.Set(Target, f);
            }
            _parms.UpdateCallback?.Invoke();
        }

        internal override void Completed()
        {
            _parms.CompleteCallback?.Invoke();
            _parms.CompleteCallbackWParms?.Invoke(new TweenEvent(_parms.CompleteParms));
        }
    }

    public class Sequence : ABSTweenComponent
    {
        readonly List<(float Start, Tweener Tween)> _items = new List<(float, Tweener)>();

        public Sequence()
        {
            Paused = true;
            HOTween.Add(this);
        }

        internal override bool TargetGone
        {
            get { return _items.Any(i => i.Tween.TargetGone); }
        }

        public void Append(Tweener tween)
        {
            HOTween.Remove(tween);
            tween.InSequence = true;
            _items.Add((Duration, tween));
            Duration += tween.FullDuration;
        }

        public void AppendInterval(float duration)
        {
            Duration += duration;
        }

        // Tweeners not reached yet go back to their start (latest first), then reached ones play in order.
        internal override void Apply(float t)
        {
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                if (_items[i].Start > t && _items[i].Tween.Props != null)
                {
                    _items[i].Tween.Goto(0);
                }
            }
            foreach ((float start, Tweener tween) in _items)
            {
                if (start <= t)
                {
                    tween.Goto(t - start);
                }
            }
        }
    }

    // One animated field or property: start and end as float components, or a path.
    sealed class PropTween
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal readonly string Name;
        readonly MemberInfo _member;
        readonly Type _type;
        readonly EaseType _ease;
        readonly float[] _from;
        readonly float[] _to;
        readonly PlugVector3Path _path;

        internal PropTween(object target, string name, object value, bool relative, EaseType ease)
        {
            Name = name;
            for (Type t = target.GetType(); _member == null && t != null; t = t.BaseType)
            {
                _member = (MemberInfo)t.GetField(name, Flags) ?? t.GetProperty(name, Flags);
            }
            if (_member == null)
            {
                throw new MissingMemberException(target.GetType().Name, name);
            }
            _type = _member is FieldInfo fi ? fi.FieldType : ((PropertyInfo)_member).PropertyType;
            object current = _member is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)_member).GetValue(target);
            _ease = ease;
            _path = value as PlugVector3Path;
            if (_path != null)
            {
                _path = _path.From((Vector3)current);
                _ease = _path.Ease;
                return;
            }
            _from = ToFloats(current);
            _to = (float[])_from.Clone();
            float[] v = ToFloats(value);
            for (int i = 0; i < Math.Min(v.Length, _to.Length); i++)
            {
                _to[i] = relative ? _from[i] + v[i] : v[i];
            }
        }

        internal float Distance
        {
            get { return _path != null ? _path.Length : MathF.Sqrt(_from.Zip(_to, (a, b) => (b - a) * (b - a)).Sum()); }
        }

        internal void Set(object target, float f)
        {
            float e = Easing.Evaluate(_ease, f);
            object v = _path != null ? _path.At(e) : FromFloats(_from.Zip(_to, (a, b) => a + (b - a) * e).ToArray());
            if (_member is FieldInfo fi)
            {
                fi.SetValue(target, v);
            }
            else
            {
                ((PropertyInfo)_member).SetValue(target, v);
            }
        }

        /// <summary>
        /// Only float, int, Vector2, Vector3, Color and Quaternion values are handled here and any
        /// other type throws ArgumentException, whereas HOTween has plugins for further types such
        /// as Vector4, Rect and string.
        /// </summary>
        static float[] ToFloats(object v)
        {
            switch (v)
            {
                case float f: return new[] { f };
                case int i: return new float[] { i };
                case Vector2 a: return new[] { a.x, a.y };
                case Vector3 a: return new[] { a.x, a.y, a.z };
                case Color c: return new[] { c.r, c.g, c.b, c.a };
                case Quaternion q: return ToFloats(q.eulerAngles);
            }
            throw new ArgumentException("HOTween stand-in cannot tween a " + v.GetType().Name);
        }

        object FromFloats(float[] f)
        {
            if (_type == typeof(float)) return f[0];
            if (_type == typeof(Vector2)) return new Vector2(f[0], f[1]);
            if (_type == typeof(Vector3)) return new Vector3(f[0], f[1], f[2]);
            if (_type == typeof(Color)) return new Color(f[0], f[1], f[2], f[3]);
            return Quaternion.Euler(f[0], f[1], f[2]);
        }
    }
}
