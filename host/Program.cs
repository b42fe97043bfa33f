// Stand-in Unity player's part (host/): options, scene loading, the frame loop, the web page's answers and the command script.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Scaffolding;
using UnityEngine;

/// <summary>
/// Drives the player from a command script, one line at a time: input commands press, move or
/// release fingers and then step frames through Engine.Step, and inspection commands print state;
/// _answered is shared by Start and Frames.
/// </summary>
public static class Program
{
    /// <summary>
    /// Index of the next Application.ExternalCalls entry that Frames has not yet answered; Start
    /// sets it back to 0.
    /// </summary>
    static int _answered;

    /// <summary>
    /// Reads --script and --mode, builds the first scene, then runs lines from the script file, or
    /// from standard input when there is no script, until input ends or a quit is requested.
    /// </summary>
    static void Main(string[] args)
    {
        string script = Option(args, "--script");
        // Without --mode the loader gets null and applies no mode; an unknown mode name makes
        // Enum.Parse throw here, outside the loop's handler.
        Start(Option(args, "--mode") == null ? null : Enum.Parse<Mode>(Option(args, "--mode")));
        TextReader input = script != null ? new StreamReader(script) : Console.In;
        string line;
        // Quit is checked before each read, so no line after a "quit" is run.
        while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
        {
            try
            {
                Run(line);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                // Only argument, format and index errors are reported, and the script goes on; for
                // example "press 0 10" has no y and prints its line here. Any other exception ends
                // the program.
                Console.WriteLine("host: " + e.Message + " in: " + line);
            }
        }
    }

    // Registers the main scene's loader and builds the first scene (tests start the player here too).
    public static void Start(Mode? mode)
    {
        _answered = 0;
        // The "load NAME" command passes these names to Application.LoadLevel.
        Engine.LevelLoaders["NetworkTest"] = Scenes.NetworkTest;
        Engine.LevelLoaders["SceneMain"] = () =>
        {
            Scenes.SceneMain();
            // Wake the scene here (Engine ends the build again after the loader) so the start runs after the Awakes.
            Engine.EndScene();
            if (mode != null)
            {
                // The mode is set before ForMode, which adds the projector's objects to the scene
                // once it has been woken.
                PlatformProxy.SetMode(mode.Value);
                Scenes.ForMode(mode.Value);
            }
            // Reopens the build so that the end Engine makes after this loader returns has a begin
            // to match.
            Engine.BeginScene();
        };
        // The splash is the first scene; SceneMain is built only when its loader runs.
        Scenes.Splash();
    }

    // Runs one line of the command script.
    public static void Run(string line)
    {
        // Text after '#' is dropped and the rest is split on whitespace, so "press 0 10 20 #
        // finger" gives press, 0, 10, 20; blank lines and lines holding only a comment do nothing.
        string[] w = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length > 0)
        {
            Run(w);
        }
    }

    static string Option(string[] args, string name)
    {
        int i = Array.IndexOf(args, name);
        // Gives the word after the option, or null when the option is missing or is the last
        // argument.
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
    }

    static float F(string s)
    {
        // The invariant culture makes "1.5" parse the same under any system locale.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    // Runs n frames; after each, the web page answers what the code asked it through Application.ExternalEval.
    static void Frames(int n)
    {
        // Stops early on quit; n of 0 or less runs no frame.
        for (; n > 0 && !Engine.QuitRequested; n--)
        {
            Engine.Step();
            while (_answered < Application.ExternalCalls.Count)
            {
                // Picks the object and message names out of a SendMessage("Obj", "Msg"...) call.
                // Calls that do not match are counted as answered all the same, so none is looked
                // at twice.
                Match m = Regex.Match(Application.ExternalCalls[_answered++], "SendMessage\\(\"([^\"]+)\", *\"([^\"]+)\"");
                if (m.Success)
                {
                    // The machine name is the string the page gives back.
                    GameObject.Find(m.Groups[1].Value).SendMessage(m.Groups[2].Value, Environment.MachineName);
                }
            }
        }
    }

    /// <summary>
    /// Each input command steps at least one frame, so the next line sees the input's effect.
    /// </summary>
    static void Run(string[] w)
    {
        switch (w[0])
        {
            case "press":
                // press ID X Y, in screen pixels; a point off the screen presses nothing and runs
                // no frame.
                Vector2 touch = new Vector2(F(w[2]), F(w[3]));
                if (OnScreen(touch))
                {
                    Input.Press(int.Parse(w[1]), touch);
                    Frames(1);
                }
                break;
            case "move":
                Input.Move(int.Parse(w[1]), new Vector2(F(w[2]), F(w[3])));
                Frames(1);
                break;
            case "release":
                Input.Release(int.Parse(w[1]));
                Frames(1);
                break;
            case "drag":
                // drag ID X1 Y1 X2 Y2 STEPS runs STEPS + 2 frames. For example, STEPS 4 from (0,0)
                // to (100,0) presses at 0, moves to 25, 50, 75 and 100, then releases. STEPS 0
                // presses and then releases at the start point.
                int id = int.Parse(w[1]), steps = int.Parse(w[6]);
                Vector2 from = new Vector2(F(w[2]), F(w[3])), to = new Vector2(F(w[4]), F(w[5]));
                if (!OnScreen(from))
                {
                    break;
                }
                Input.Press(id, from);
                Frames(1);
                for (int i = 1; i <= steps; i++)
                {
                    Input.Move(id, from + (to - from) * ((float)i / steps));
                    Frames(1);
                }
                Input.Release(id);
                Frames(1);
                break;
            case "tap":
                // Finger 0 touches the object's centre on screen for one frame.
                Vector2 at = ScreenPosition(Find(w[1]));
                if (!OnScreen(at))
                {
                    break;
                }
                Input.Press(0, at);
                Frames(1);
                Input.Release(0);
                Frames(1);
                break;
            case "moveobj":
                Transform t = Find(w[1]).transform;
                // Only x and y change; z keeps the object's drawing depth.
                t.position = new Vector3(F(w[2]), F(w[3]), t.position.z);
                break;
            case "wait":
                // Seconds at 60 frames each, so "wait 0.5" runs 30 frames.
                Frames((int)Math.Round(F(w[1]) * 60f));
                break;
            case "sleep":
                // Real time, for the network: frames keep running, about one each 1/60 s.
                for (DateTime end = DateTime.Now.AddSeconds(F(w[1])); DateTime.Now < end && !Engine.QuitRequested; Thread.Sleep(16))
                {
                    Frames(1);
                }
                break;
            case "pause":
            case "resume":
                // Both words share one branch: "pause" gives true and "resume" gives false.
                Engine.Pause(w[0] == "pause");
                break;
            case "quit":
                Application.Quit();
                break;
            case "key":
                Input.PressKey(Enum.Parse<KeyCode>(w[1]));
                Frames(1);
                break;
            case "gui":
                // The rest of the line is joined, so labels with spaces can be pressed.
                GUI.Press(string.Join(" ", w.Skip(1)));
                Frames(1);
                break;
            case "mode":
                // Sets only the platform mode, without the scene changes that Scenes.ForMode
                // makes.
                PlatformProxy.SetMode(Enum.Parse<Mode>(w[1]));
                break;
            case "load":
                Application.LoadLevel(w[1]);
                Frames(1);
                break;
            case "send":
                // As the web page's SendMessage: one object, one message, one string.
                Find(w[1]).SendMessage(w[2], string.Join(" ", w.Skip(3)));
                Frames(1);
                break;
            case "overlay":
                // Opens an overlay view by its type name and keeps it up, to look at one on its own.
                UnityEngine.Object.FindObjectOfType<ViewManager>().RequestOverlayOpen(typeof(AppController).Assembly.GetType(w[1]));
                break;
            case "levelcreator":
                LevelCreatorDriver.Run(w);
                break;
            case "cms":
                CmsEditorDriver.Run(w);
                break;
            case "shader":
                // A texture bound under the name is printed with its size; otherwise the global
                // float is printed.
                object v = (object)Shader.GetGlobalTexture(w[1]) ?? Shader.GetGlobalFloat(w[1]);
                Console.WriteLine("shader " + w[1] + ": " + (v is Texture tex ? tex.GetType().Name + " " + tex.width + "x" + tex.height : v));
                break;
            case "dump":
                Dump(w.Length > 1 ? w[1] : null);
                break;
            default:
                // An unknown first word is reported by Main's handler, which then goes on to the
                // next line.
                throw new ArgumentException("unknown command");
        }
    }

    static GameObject Find(string path)
    {
        // GameObject.Find sees only active objects; the ArgumentException lets Main report the
        // line and go on.
        GameObject go = GameObject.Find(path);
        if (go == null)
        {
            throw new ArgumentException("no active object " + path);
        }
        return go;
    }

    // No finger touches outside the screen: such a touch presses nothing.
    static bool OnScreen(Vector2 at)
    {
        // Both edges count as on the screen: with a width of 1920, x = 1920 is pressed but x =
        // 1921 is not.
        bool on = at.x >= 0f && at.y >= 0f && at.x <= Screen.width && at.y <= Screen.height;
        if (!on)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "host: ({0:0},{1:0}) is off the screen: nothing pressed", at.x, at.y));
        }
        return on;
    }

    // The object's centre as seen by the camera that shows its layer.
    static Vector2 ScreenPosition(GameObject go)
    {
        // Camera choice in order: the button's own input camera, then the first camera whose
        // culling mask has the object's layer bit, then Camera.main.
        Camera cam = go.GetComponent<AbstractButton>()?.inputCamera;
        cam = cam ?? Camera.allCameras.FirstOrDefault(c => (c.cullingMask & 1 << go.layer) != 0) ?? Camera.main;
        // The centre comes from the collider's bounds, else the renderer's, else the transform's
        // position.
        Vector3 centre = go.GetComponent<Collider>() != null ? go.GetComponent<Collider>().bounds.center : go.renderer != null ? go.renderer.bounds.center : go.transform.position;
        return cam.WorldToScreenPoint(centre);
    }

    // The current view and overlays, the sounds playing; then no path: the current view and overlays in full; "/": the
    // scene roots; else the active objects under the path.
    static void Dump(string path)
    {
        ViewManager views = UnityEngine.Object.FindObjectOfType<ViewManager>();
        Console.WriteLine("[dump t=" + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + "] view: " + views?.CurrentScreen?.GetType().Name
            + " overlays: " + string.Join(",", views?.GetCurrentOverlays().Keys.Select(k => k.Name) ?? new string[0]));
        // Newlines are escaped so each GUI item stays on one output line.
        foreach (string item in GUI.Drawn)
        {
            Console.WriteLine("  gui " + item.Replace("\n", "\\n"));
        }
        foreach (AudioSource a in UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>().Where(a => a.isPlaying))
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  sound {0} volume {1:0.##} pitch {2:0.##}{3}", a.clip.name, a.volume, a.pitch, a.loop ? " loop" : ""));
        }
        if (path == "/")
        {
            foreach (Transform root in UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Where(r => r.parent == null))
            {
                // Roots are not expanded: each one prints a single line with its child count.
                Dump(root, 0, false);
            }
        }
        else if (path != null)
        {
            // An explicit path prints its active children to any depth.
            Dump(Find(path).transform, 0, true);
        }
        else if (views?.CurrentScreen != null)
        {
            // The current screen is put before the overlays so it prints first.
            foreach (AbstractView view in views.GetCurrentOverlays().Values.Prepend(views.CurrentScreen))
            {
                Dump(view.transform, 0, true);
            }
        }
    }

    static void Dump(Transform t, int depth, bool deep)
    {
        // Two spaces of indent per level of depth.
        StringBuilder s = new StringBuilder(new string(' ', depth * 2) + t.name + " [");
        s.Append(string.Join(",", t.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name)));
        Vector3 p = t.position;
        s.AppendFormat(CultureInfo.InvariantCulture, "] pos({0:0.##},{1:0.##},{2:0.##})", p.x, p.y, p.z);
        // The colour comes from the first of the tk2d sprite, the tk2d text mesh and the
        // SpriteRenderer that the object has.
        Color? colour = t.GetComponent<tk2dBaseSprite>()?.color ?? t.GetComponent<tk2dTextMesh>()?.color ?? t.GetComponent<SpriteRenderer>()?.color;
        if (colour != null)
        {
            Color c = colour.Value;
            s.AppendFormat(CultureInfo.InvariantCulture, " colour({0:0.##},{1:0.##},{2:0.##},{3:0.##})", c.r, c.g, c.b, c.a);
        }
        if (t.GetComponent<CarVO>() != null)
        {
            s.Append(" player " + t.GetComponent<CarVO>().playerID);
        }
        tk2dTextMesh text = t.GetComponent<tk2dTextMesh>();
        if (text != null)
        {
            s.Append(" text\"" + text.text.Replace("\n", "\\n") + "\"");
        }
        Mesh mesh = t.GetComponent<SkinnedMeshRenderer>()?.sharedMesh ?? t.GetComponent<MeshFilter>()?.sharedMesh;
        // Empty meshes are left out; "12v,4t" means 12 vertices and 4 triangles, three indices to
        // a triangle.
        if (mesh != null && mesh.vertexCount > 0)
        {
            s.Append(" mesh(" + mesh.vertexCount + "v," + mesh.triangles.Length / 3 + "t," + mesh.colors.Length + "c)");
        }
        if (t.renderer != null && !t.renderer.enabled)
        {
            s.Append(" hidden");
        }
        // The texture offset is printed only when it is not zero, for example on a scrolling
        // material.
        Vector2 uv = t.renderer?.sharedMaterial?.mainTextureOffset ?? Vector2.zero;
        if (uv != Vector2.zero)
        {
            s.AppendFormat(CultureInfo.InvariantCulture, " uv({0:0.###},{1:0.###})", uv.x, uv.y);
        }
        float z = t.rotation.eulerAngles.z;
        // Angles within 0.05 degrees of zero, such as 359.97, count as unrotated and are not
        // printed.
        if (z > 0.05f && z < 359.95f)
        {
            s.AppendFormat(CultureInfo.InvariantCulture, " rot({0:0.#})", z);
        }
        Animation anim = t.GetComponent<Animation>();
        if (anim != null && anim.isPlaying)
        {
            s.Append(" playing(" + string.Join(",", anim.Cast<AnimationState>().Where(a => a.enabled).Select(a => a.name)) + ")");
        }
        Console.WriteLine(s.Append(" children " + t.childCount));
        foreach (Transform child in t)
        {
            // Inactive children are skipped but are still counted in the line's child count.
            if (deep && child.gameObject.activeSelf)
            {
                Dump(child, depth + 1, true);
            }
        }
    }
}
