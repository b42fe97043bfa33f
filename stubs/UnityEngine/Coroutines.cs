// Stand-in for Unity 4's coroutines and yield instructions, resumed by Engine's frame phases. Written for this project.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Fixed, Update, EndOfFrame }

        static readonly List<Coroutine> running = new List<Coroutine>();

        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        IEnumerator routine;
        MonoBehaviour owner;
        string methodName;
        object waitFor;
        int yieldFrame;
        double resumeAt;
        bool done;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            // Unity also refuses to start a coroutine on an inactive object and logs an error, but
            // the message wording here is this stub's own.
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("StartCoroutine on inactive object '" + owner.name + "' ignored.");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, methodName = methodName, routine = routine };
            c.stack.Push(routine);
            running.Add(c);
            c.Advance();
            return c;
        }

        void Advance()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    done = true;
                    Debug.LogException(e);
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    done = stack.Count == 0;
                    if (done)
                    {
                        // Whoever waits on this coroutine goes on at once, in the same frame.
                        foreach (Coroutine waiting in running.ToArray())
                        {
                            if (waiting.waitFor == this && !waiting.done)
                            {
                                waiting.Advance();
                            }
                        }
                    }
                    continue;
                }
                waitFor = top.Current;
                if (waitFor is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                yieldFrame = Time.frameCount;
                if (waitFor is WaitForSeconds w)
                {
                    resumeAt = Time.timeExact + w.seconds;
                }
                return;
            }
        }

        bool Ready(Phase phase)
        {
            if (waitFor is WaitForFixedUpdate)
            {
                return phase == Phase.Fixed;
            }
            if (waitFor is WaitForEndOfFrame)
            {
                return phase == Phase.EndOfFrame;
            }
            if (phase != Phase.Update)
            {
                return false;
            }
            switch (waitFor)
            {
                case WaitForSeconds _:
                    return Time.timeExact + 1e-6 >= resumeAt;
                case Coroutine c:
                    return c.done;
                case AsyncOperation op:
                    return op.isDone;
                case WWW www:
                    return www.isDone;
                default:
                    return Time.frameCount > yieldFrame;
            }
        }

        internal static void Resume(Phase phase)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (!c.done && c.Ready(phase))
                {
                    c.Advance();
                }
            }
            running.RemoveAll(c => c.done);
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in running)
            {
                if (c.owner == (object)owner && (methodName == null || c.methodName == methodName))
                {
                    c.done = true;
                }
            }
        }

        internal static void StopRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in running)
            {
                if (c.owner == (object)owner && c.routine == routine)
                {
                    c.done = true;
                }
            }
        }

        internal static void Clear() { running.Clear(); }
    }
}
