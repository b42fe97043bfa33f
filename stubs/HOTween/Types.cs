// Stand-in for HOTween (Holoville.HOTween, Unity tween engine): enums, callback types and easing curves. Written for this project.
using System;

namespace Holoville.HOTween
{
    /// <summary>
    /// Only ten of HOTween's ease types are here; its sine, exponential, elastic and other curves
    /// are missing.
    /// </summary>
    public enum EaseType
    {
        Linear,
        EaseInQuad,
        EaseOutQuad,
        EaseInOutQuad,
        EaseInCubic,
        EaseOutCubic,
        EaseInOutCubic,
        EaseInBack,
        EaseOutBack,
        EaseOutBounce
    }

    /// <summary>
    /// HOTween also has YoyoInverse and Incremental loops, which this stub lacks.
    /// </summary>
    public enum LoopType
    {
        Restart,
        Yoyo
    }

    /// <summary>
    /// HOTween also has Linear; only Curved exists here.
    /// </summary>
    public enum PathType
    {
        Curved
    }

    public class TweenEvent
    {
        public readonly object[] parms;

        internal TweenEvent(object[] parms)
        {
            this.parms = parms;
        }
    }

    static class Easing
    {
        const float Back = 1.70158f;

        internal static float Evaluate(EaseType ease, float t)
        {
            switch (ease)
            {
                case EaseType.EaseInQuad: return t * t;
                case EaseType.EaseOutQuad: return t * (2 - t);
                case EaseType.EaseInOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                case EaseType.EaseInCubic: return t * t * t;
                case EaseType.EaseOutCubic: return 1 - (1 - t) * (1 - t) * (1 - t);
                case EaseType.EaseInOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - 4 * (1 - t) * (1 - t) * (1 - t);
                case EaseType.EaseInBack: return t * t * ((Back + 1) * t - Back);
                case EaseType.EaseOutBack:
                    float u = t - 1;
                    return u * u * ((Back + 1) * u + Back) + 1;
                case EaseType.EaseOutBounce: return Bounce(t);
                default: return t;
            }
        }

        static float Bounce(float t)
        {
            const float k = 7.5625f;
            if (t < 1 / 2.75f)
            {
                return k * t * t;
            }
            if (t < 2 / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return k * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return k * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return k * t * t + 0.984375f;
        }
    }
}

namespace Holoville.HOTween.Core
{
    public static class TweenDelegate
    {
        public delegate void TweenCallback();

        public delegate void TweenCallbackWParms(Holoville.HOTween.TweenEvent p_callbackData);
    }
}
