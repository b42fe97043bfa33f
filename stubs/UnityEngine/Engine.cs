// Stand-in runtime for Unity 4's player loop: scene registry, messages by reflection, frame steps,
// Invoke timers, deferred Destroy, scene builds and level loading. Written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly Dictionary<string, Action> LevelLoaders = new Dictionary<string, Action>();
        public static bool QuitRequested;
        public static event Action<float> FrameTick;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> deferred = new List<Component>();
        static readonly List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<Action> nextFrame = new List<Action>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
        static int sceneDepth;
        static double fixedAccumulator;

        class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Due;
            public float Repeat;
        }

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static GameObject[] SceneObjects() { return objects.ToArray(); }

        internal static IEnumerable<Component> SceneComponents()
        {
            foreach (GameObject go in objects.ToArray())
            {
                foreach (Component c in go.components.ToArray())
                {
                    yield return c;
                }
            }
        }

        // A component just added to a scene object: awake now, or at EndScene while a scene is built.
        internal static void Added(Component c)
        {
            if (c.go.template)
            {
                return;
            }
            if (sceneDepth > 0)
            {
                deferred.Add(c);
                return;
            }
            Refresh(c);
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object and enabled flag.
        internal static void Refresh(Component c)
        {
            if (c.destroyed || c.go.template || (sceneDepth > 0 && deferred.Contains(c)))
            {
                return;
            }
            bool active = c.go.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            bool wanted = active && c.IsEnabled && !c.destroyed && c.go.activeInHierarchy;
            if (wanted && !c.live)
            {
                c.live = true;
                Call(c, "OnEnable");
            }
            else if (!wanted && c.live)
            {
                c.live = false;
                Call(c, "OnDisable");
            }
            if (!c.go.activeInHierarchy && c is MonoBehaviour mb)
            {
                Coroutine.Stop(mb, null);
            }
        }

        internal static void RefreshTree(Transform t)
        {
            foreach (Component c in t.gameObject.components.ToArray())
            {
                Refresh(c);
            }
            foreach (Transform child in t.children.ToArray())
            {
                RefreshTree(child);
            }
        }

        public static void BeginScene() { sceneDepth++; }

        public static void EndScene()
        {
            if (--sceneDepth > 0)
            {
                return;
            }
            Component[] created = deferred.ToArray();
            deferred.Clear();
            foreach (Component c in created)
            {
                Refresh(c);
            }
        }

        static MethodInfo FindMethod(Type type, string name, bool hasArg)
        {
            (Type, string, bool) key = (type, name, hasArg);
            if (methods.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name == name && n <= 1 && (found == null || n == (hasArg ? 1 : 0)))
                    {
                        found = m;
                    }
                }
            }
            methods[key] = found;
            return found;
        }

        // Calls a message by name; a returned IEnumerator runs as a coroutine. Exceptions are logged, as Unity does.
        internal static bool Call(Component target, string name, object arg = null, bool hasArg = false)
        {
            MethodInfo m = FindMethod(target.GetType(), name, hasArg);
            if (m == null)
            {
                return false;
            }
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                {
                    Coroutine.Start(mb, routine, null);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        // Calls a method by name and hands back its result (null when there is no such method).
        internal static object Invoke(Component target, string name, object arg, bool hasArg)
        {
            MethodInfo m = FindMethod(target.GetType(), name, hasArg);
            try
            {
                return m?.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                return null;
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { Owner = owner, Method = method, Due = Time.timeExact + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(e => e.Owner == (object)owner && (method == null || e.Method == method));
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (!invokes.Contains(e) || !Object.Alive(e.Owner))
                {
                    invokes.Remove(e);
                    continue;
                }
                if (Time.timeExact + 1e-6 < e.Due)
                {
                    continue;
                }
                if (e.Repeat > 0f)
                {
                    e.Due += e.Repeat;
                }
                else
                {
                    invokes.Remove(e);
                }
                if (!Call(e.Owner, e.Method))
                {
                    Debug.LogError("Invoke: no method '" + e.Method + "' on " + e.Owner.GetType().Name + ".");
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (Object.Alive(obj))
            {
                doomed.Add(new KeyValuePair<Object, double>(obj, Time.timeExact + delay));
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> tree = new List<GameObject>();
                Collect(go.transform, tree);
                for (int i = tree.Count - 1; i >= 0; i--)
                {
                    foreach (Component c in tree[i].components.ToArray())
                    {
                        Disable(c);
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        Kill(c);
                    }
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.Unlink();
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroy: the Transform of '" + c.name + "' goes only with its GameObject.");
                    return;
                }
                Disable(c);
                Kill(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void Collect(Transform t, List<GameObject> tree)
        {
            tree.Add(t.gameObject);
            foreach (Transform child in t.children.ToArray())
            {
                Collect(child, tree);
            }
        }

        static void Disable(Component c)
        {
            if (c.live)
            {
                c.live = false;
                Call(c, "OnDisable");
            }
        }

        static void Kill(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            if (c.awoken)
            {
                Call(c, "OnDestroy");
            }
            c.destroyed = true;
            c.go.components.Remove(c);
            deferred.Remove(c);
            if (c is MonoBehaviour mb)
            {
                Coroutine.Stop(mb, null);
            }
        }

        static List<Component> Live()
        {
            List<Component> live = new List<Component>();
            foreach (Component c in SceneComponents())
            {
                if (c.live)
                {
                    live.Add(c);
                }
            }
            return live;
        }

        static void Send(List<Component> targets, string message)
        {
            foreach (Component c in targets)
            {
                if (c.live)
                {
                    if (!c.started)
                    {
                        c.started = true;
                        Call(c, "Start");
                    }
                    if (c.live && message != null)
                    {
                        Call(c, message);
                    }
                }
            }
        }

        public static void Step()
        {
            // Each step is one frame of exactly 1/60 second, whereas Unity takes each frame's
            // length from the measured clock.
            Time.Advance(1f / 60f);
            Input.BeginFrame();
            foreach (Action a in nextFrame.ToArray())
            {
                nextFrame.Remove(a);
                a();
            }
            Send(Live(), null);
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-7)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Send(Live(), "FixedUpdate");
                Coroutine.Resume(Coroutine.Phase.Fixed);
                Time.inFixedStep = false;
            }
            Send(Live(), "Update");
            FrameTick?.Invoke(Time.deltaTime);
            Coroutine.Resume(Coroutine.Phase.Update);
            RunInvokes();
            Send(Live(), "LateUpdate");
            Camera.RenderAll();
            GUI.BeginFrame();
            // OnGUI is sent once per frame here, whereas Unity calls it at least twice per frame,
            // for layout and repaint events, plus once for each input event.
            Send(Live(), "OnGUI");
            Coroutine.Resume(Coroutine.Phase.EndOfFrame);
            // Due destroys are carried out last, after rendering and OnGUI, whereas Unity finishes
            // delayed destruction after the current Update loop and before rendering.
            foreach (KeyValuePair<Object, double> d in doomed.ToArray())
            {
                if (d.Value <= Time.timeExact + 1e-6)
                {
                    doomed.Remove(d);
                    DestroyNow(d.Key);
                }
            }
        }

        public static void Run(float seconds)
        {
            // Only whole frames run: 0.5 seconds gives 30 steps, and 0.01 seconds gives 0.6, which
            // rounds to one step. A quit request ends the run early.
            for (int n = (int)Math.Round(seconds * 60f); n > 0 && !QuitRequested; n--)
            {
                Step();
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            deferred.Clear();
            doomed.Clear();
            invokes.Clear();
            nextFrame.Clear();
            sceneDepth = 0;
            fixedAccumulator = 0;
            QuitRequested = false;
            Coroutine.Clear();
            Time.Clear();
            Input.Clear();
            GUI.Clear();
            Screen.SetResolution(1920, 1080, true);
            Application.Clear();
            Resources.Clear();
            PlayerPrefs.Clear();
            Shader.Clear();
            RenderTexture.Clear();
            Physics2D.Clear();
        }

        internal static void RunNextFrame(Action a) { nextFrame.Add(a); }

        /// <summary>
        /// Destroys the old scene and builds the new one immediately within this call, using the
        /// loader registered under the name in place of a scene file.
        /// </summary>
        internal static void LoadLevel(string name, bool additive)
        {
            if (!additive)
            {
                foreach (GameObject go in objects.ToArray())
                {
                    if (go.transform.parent == null && !go.keepOnLoad)
                    {
                        DestroyNow(go);
                    }
                }
            }
            if (!LevelLoaders.TryGetValue(name, out Action loader))
            {
                Debug.LogError("LoadLevel: no loader registered for '" + name + "'.");
                return;
            }
            BeginScene();
            try
            {
                loader();
            }
            finally
            {
                EndScene();
            }
        }

        public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused, true); }

        internal static void Broadcast(string message, object arg, bool hasArg)
        {
            foreach (Component c in SceneComponents())
            {
                if (c.awoken && c.go.activeInHierarchy)
                {
                    Call(c, message, arg, hasArg);
                }
            }
        }
    }
}
