// Stand-in for HOTween's TweenParms: the fluent settings handed to HOTween.To. Written for this project.
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
    public class TweenParms
    {
        internal readonly List<(string Name, object Value, bool Relative)> Props = new List<(string, object, bool)>();
        internal EaseType EaseKind = EaseType.EaseOutQuad;
        internal float DelayTime;
        internal int LoopCount = 1;
        internal LoopType LoopKind;
        internal bool IsSpeedBased;
        internal TweenDelegate.TweenCallback UpdateCallback;
        internal TweenDelegate.TweenCallback CompleteCallback;
        internal TweenDelegate.TweenCallbackWParms CompleteCallbackWParms;
        internal object[] CompleteParms;

        public TweenParms Prop(string propName, object endVal)
        {
            return Prop(propName, endVal, false);
        }

        public TweenParms Prop(string propName, object endVal, bool isRelative)
        {
            Props.Add((propName, endVal, isRelative));
            return this;
        }

        public TweenParms Ease(EaseType easeType)
        {
            EaseKind = easeType;
            return this;
        }

        public TweenParms Delay(float delay)
        {
            DelayTime = delay;
            return this;
        }

        public TweenParms Loops(int loops)
        {
            LoopCount = loops;
            return this;
        }

        public TweenParms Loops(int loops, LoopType loopType)
        {
            LoopCount = loops;
            LoopKind = loopType;
            return this;
        }

        public TweenParms SpeedBased()
        {
            IsSpeedBased = true;
            return this;
        }

        public TweenParms OnUpdate(TweenDelegate.TweenCallback function)
        {
            UpdateCallback = function;
            return this;
        }

        public TweenParms OnComplete(TweenDelegate.TweenCallback function)
        {
            CompleteCallback = function;
            return this;
        }

        public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms function, params object[] funcParms)
        {
            CompleteCallbackWParms = function;
            CompleteParms = funcParms;
            return this;
        }
    }
}
