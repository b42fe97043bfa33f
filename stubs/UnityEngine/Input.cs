// Stand-in for Unity 4's Input, fed by host/ and tests (Press/Move/Release fingers, PressKey); each
// Engine.Step shows the fed state as that frame's touches, mouse and keys. Written for this project.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    /// <summary>
    /// This stub's Touch carries only the finger id, position and phase, unlike Unity's, which also
    /// gives deltaPosition, deltaTime and tapCount.
    /// </summary>
    public struct Touch
    {
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    /// <summary>
    /// Only a few of Unity's key codes are present, with the same numbers Unity gives them.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        class Finger
        {
            public int Id;
            public Vector2 Fed, Shown;
            public bool Fresh, Released;
            public Touch Touch;
        }

        static readonly SortedDictionary<int, Finger> fingers = new SortedDictionary<int, Finger>();
        static readonly List<Touch> frameTouches = new List<Touch>();
        static readonly HashSet<KeyCode> fedKeys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> frameKeys = new HashSet<KeyCode>();
        static Vector3 mouse;

        public static void Press(int fingerId, Vector2 screenPos)
        {
            fingers[fingerId] = new Finger { Id = fingerId, Fed = screenPos, Shown = screenPos, Fresh = true };
        }

        public static void Move(int fingerId, Vector2 screenPos)
        {
            if (fingers.TryGetValue(fingerId, out Finger f))
            {
                f.Fed = screenPos;
            }
        }

        public static void Release(int fingerId)
        {
            if (fingers.TryGetValue(fingerId, out Finger f))
            {
                f.Released = true;
            }
        }

        public static void PressKey(KeyCode key) { fedKeys.Add(key); }

        internal static void BeginFrame()
        {
            frameTouches.Clear();
            foreach (Finger f in new List<Finger>(fingers.Values))
            {
                TouchPhase phase;
                if (f.Fresh)
                {
                    phase = TouchPhase.Began;
                    f.Fresh = false;
                }
                else if (f.Touch.phase == TouchPhase.Ended)
                {
                    fingers.Remove(f.Id);
                    continue;
                }
                else if (f.Released)
                {
                    phase = TouchPhase.Ended;
                }
                else
                {
                    phase = f.Fed != f.Shown ? TouchPhase.Moved : TouchPhase.Stationary;
                }
                f.Touch = new Touch { fingerId = f.Id, position = f.Fed, phase = phase };
                f.Shown = f.Fed;
                frameTouches.Add(f.Touch);
                if (f.Id == 0)
                {
                    mouse = f.Fed;
                }
            }
            frameKeys.Clear();
            frameKeys.UnionWith(fedKeys);
            fedKeys.Clear();
        }

        internal static void Clear()
        {
            fingers.Clear();
            frameTouches.Clear();
            fedKeys.Clear();
            frameKeys.Clear();
            mouse = Vector3.zero;
        }

        public static int touchCount { get { return frameTouches.Count; } }
        public static Touch GetTouch(int index) { return frameTouches[index]; }

        public static Vector3 mousePosition { get { return mouse; } }

        static TouchPhase? MousePhase(int button)
        {
            // Only button 0, read from finger 0, reports here. Any other button gets no phase, so
            // it reads as never held, pressed or released, unlike Unity, which reports the right
            // and middle mouse buttons.
            int i = button == 0 ? frameTouches.FindIndex(x => x.fingerId == 0) : -1;
            return i < 0 ? (TouchPhase?)null : frameTouches[i].phase;
        }

        public static bool GetMouseButton(int button)
        {
            TouchPhase? p = MousePhase(button);
            return p.HasValue && p != TouchPhase.Ended;
        }

        public static bool GetMouseButtonDown(int button) { return MousePhase(button) == TouchPhase.Began; }
        public static bool GetMouseButtonUp(int button) { return MousePhase(button) == TouchPhase.Ended; }

        public static bool GetKeyDown(KeyCode key) { return frameKeys.Contains(key); }
    }
}
