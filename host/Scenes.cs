// Stand-in Unity player's part (host/): the two scenes built in code, only the placeholders, components and inspector values the scripts look up.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Scaffolding;
using UnityEngine;

/// <summary>
/// Builds the scenes in code from path lines: Made maps each full path to its object, so later
/// calls can look objects up by path to set values and wire buttons. Only Splash clears Made.
/// </summary>
static class Scenes
{
    /// <summary>
    /// Every concrete Component type in the game's assembly and in the engine's assembly, keyed by
    /// short name. When two types share a name, the first one found is used, and the game's
    /// assembly is searched first.
    /// </summary>
    static readonly Dictionary<string, Type> Types = new[] { typeof(AppController), typeof(GameObject) }
        .SelectMany(t => t.Assembly.GetTypes())
        .Where(t => t.IsSubclassOf(typeof(Component)) && !t.IsAbstract)
        .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
    static readonly Dictionary<string, GameObject> Made = new Dictionary<string, GameObject>();
    /// <summary>
    /// Layer index of "View", the layer whose box colliders Make sizes.
    /// </summary>
    static readonly int View = LayerMask.NameToLayer("View");

    static GameObject G(string path)
    {
        // Throws KeyNotFoundException for a path that Make or Node has not created.
        return Made[path];
    }

    static T C<T>(string path)
    {
        // Gives null when the object has no such component.
        return G(path).GetComponent<T>();
    }

    // Lines "path[@Layer][=x,y[,z]][:Component,...]" under a base path; a leading "!" leaves the object inactive.
    // Missing parents are made on the way and take their parent's layer.
    static void Make(string under, params string[] lines)
    {
        foreach (string line in lines)
        {
            // For example, "/Play@View=0,-500:ScaffoldingButton,BoxCollider" splits into the path
            // "/Play", the layer "View", the position (0,-500) and two components. A line with an
            // empty path, such as "!:MainMenuView", means the base object itself.
            string[] parts = line.Split(':');
            string[] head = parts[0].Split('=');
            string[] pathLayer = head[0].TrimStart('!').Split('@');
            // The path is joined as it stands, so either the base ends in "/" or the line begins
            // with one; a layer of -1 leaves the layer as it is.
            GameObject go = Node(under + pathLayer[0], pathLayer.Length > 1 ? LayerMask.NameToLayer(pathLayer[1]) : -1);
            if (head.Length > 1)
            {
                float[] p = head[1].Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                // With two numbers, z is 0.
                go.transform.localPosition = new Vector3(p[0], p[1], p.Length > 2 ? p[2] : 0f);
            }
            foreach (string name in parts.Length > 1 ? parts[1].Split(',') : new string[0])
            {
                // An unknown component name throws KeyNotFoundException from the Types lookup.
                Component c = go.AddComponent(Types[name]);
                Serialized(c);
                if (c is BoxCollider box && go.layer == View)
                {
                    // Gives each button on the View layer a 300 by 150 hit area, for example the
                    // cheats button at (1820,980).
                    box.size = new Vector3(300f, 150f, 10f);
                }
            }
            if (line.StartsWith("!"))
            {
                // The object is made inactive only after its components and position are set.
                go.SetActive(false);
            }
        }
    }

    static GameObject Node(string path, int layer)
    {
        GameObject go;
        if (!Made.TryGetValue(path, out go))
        {
            // "A/B/C" makes "C" under "A/B", which is made first if needed and keeps its own
            // layer. A path with no slash becomes a root.
            int cut = path.LastIndexOf('/');
            go = new GameObject(path.Substring(cut + 1));
            if (cut > 0)
            {
                GameObject parent = Node(path.Substring(0, cut), -1);
                go.transform.parent = parent.transform;
                go.transform.localPosition = Vector3.zero;
                // A new child takes its parent's layer, so children of "!@View" views are on View
                // too. A layer given on the line overrides it below, even on an object that
                // already exists, such as MeshCamera when GlowImageEffectFinal is added.
                go.layer = parent.layer;
            }
            Made[path] = go;
        }
        if (layer >= 0)
        {
            go.layer = layer;
        }
        return go;
    }

    // As Unity's scene loading does, serialized fields are never null: empty strings, arrays and lists.
    static void Serialized(Component c)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            // Values that are already set and readonly fields are kept.
            if (f.GetValue(c) != null || f.IsInitOnly)
            {
                continue;
            }
            if (f.FieldType == typeof(string))
            {
                f.SetValue(c, "");
            }
            else if (f.FieldType.IsArray)
            {
                f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
            }
            else if (typeof(IList).IsAssignableFrom(f.FieldType) && f.FieldType.IsGenericType)
            {
                // Only generic list types, such as List<T>, are filled; other reference types stay
                // null.
                f.SetValue(c, Activator.CreateInstance(f.FieldType));
            }
        }
    }

    static void Cam(string path, float size, params string[] layers)
    {
        Camera cam = C<Camera>(path);
        cam.orthographic = true;
        cam.orthographicSize = size;
        // Each layer name sets its bit in the mask; with no names, as for UIFrontCamera, the mask
        // is 0.
        cam.cullingMask = layers.Aggregate(0, (m, l) => m | 1 << LayerMask.NameToLayer(l));
    }

    static void Anchor(string path, tk2dBaseSprite.Anchor point, float x, float y)
    {
        tk2dCameraAnchor anchor = C<tk2dCameraAnchor>(path);
        anchor.AnchorPoint = point;
        // Offsets are in pixels from the anchor point, so the right and top anchors below use
        // negative x or y.
        anchor.AnchorOffsetPixels = new Vector2(x, y);
    }

    // Where the code leaves a button's action to the scene: send a message to an object, or request a view.
    static void Wire(string path, string target, string message, string view = "")
    {
        AbstractButton button = C<AbstractButton>(path);
        // A null target leaves the button with no message object, as for buttons that only request
        // a view.
        button.messageTarget = target == null ? null : G(target);
        button.messageName = message;
        button.requestView = view;
    }

    public static void Splash()
    {
        // Clears the path map before building the splash, since paths are reused from scene to
        // scene.
        Made.Clear();
        Engine.BeginScene();
        Make("", "SplashScreen@TransparentFX:SplashScreenDisplay", "SplashScreen/SMLogo:SpriteRenderer",
            "SplashScreen/PreLogo:SpriteRenderer", "SplashScreen/Camera=0,0,-10:Camera", "SplashScreen/bg:tk2dSlicedSprite");
        // This camera sees only TransparentFX, the layer the splash objects are on.
        Cam("SplashScreen/Camera", 540f, "TransparentFX");
        Engine.EndScene();
    }

    public static void SceneMain()
    {
        // Opens no build of its own, unlike Splash; it runs as the loader that Start registers.
        Make("",
            "UICamera=0,0,-10:Camera", "UIFrontCamera=0,0,-10:Camera", "OverlayMeshCamera=0,0,-10:Camera",
            "MeshCamera=0,0,-10:Camera,CaptureImage", "TerrainCamera=0,0,-10:Camera,ForceAspectRatio",
            "PlatformProxy:PlatformProxy", "CMSProxy:CMSProxy,CMSLoaderRuntime", "Storage:Storage", "SoundProxy:SoundProxy",
            "HighScoreModel:HighScoreModel", "InputManager:InputManager", "SmartFoxConnection:SmartFoxConnection",
            "SSIDProxy:SSIDProxy", "GameEngine:GameEngine", "TerrainModel:TerrainModel", "CarFactory:CarFactory", "CarFactory/Camera:Camera,CaptureImage",
            "CarPhysicsFactory:CarPhysicsFactory", "MeshBuilder:MeshBuilder", "CircleBuilder:CircleBuilder",
            "DrawingModel:DrawingModel",
            "AppController:AppController,AttractionModeController", "DebugMenu:DebugMenu",
            "DebugMenu/CheatsButton@View=1820,980:ScaffoldingButton,BoxCollider", "ViewManager:ViewManager");
        // The orthographic size is half the view height: 1080 gives the UI a height of 2160 units,
        // and 5.4 below gives the meshes 10.8 world units.
        Cam("UICamera", 1080f, "View");
        Cam("UIFrontCamera", 1080f);
        Cam("OverlayMeshCamera", 5.4f, "UIMesh");
        Cam("MeshCamera", 5.4f, "Default", "Lines", "UnconnectedWheels");
        Cam("TerrainCamera", 8f, "Vehicles");
        // MainCamera is the tag that Camera.main looks up.
        G("MeshCamera").tag = "MainCamera";
        C<CaptureImage>("MeshCamera").fastBloomMaterial = new Material(Shader.Find("Hidden/FastBloom"));
        C<CaptureImage>("MeshCamera").endMaterial = new Material(Shader.Find("Unlit/Transparent"));
        Cam("CarFactory/Camera", 5.4f, "Vehicles");
        C<CaptureImage>("CarFactory/Camera").fastBloomMaterial = new Material(Shader.Find("Hidden/FastBloom"));
        C<CaptureImage>("CarFactory/Camera").endMaterial = new Material(Shader.Find("Unlit/Transparent"));
        // Cameras render each frame: the captures' effects run only when their code asks (CaptureGeneric turns its script on,
        // Capture renders its camera by hand).
        C<CaptureImage>("MeshCamera").enabled = false;
        C<Camera>("CarFactory/Camera").enabled = false;
        // Glow: the glow camera (drawn first) blurs the lines into the global _Glow, which the mesh camera's final effect adds on.
        Make("", "GlowCamera=0,0,-10:Camera,GlowImageEffect", "MeshCamera:GlowImageEffectFinal");
        Cam("GlowCamera", 5.4f, "Lines");
        C<Camera>("GlowCamera").depth = -1f;
        // The chained assignment gives both glow components the same overlay shader.
        C<GlowImageEffect>("GlowCamera").overlayShader = C<GlowImageEffectFinal>("MeshCamera").overlayShader = Shader.Find("Hidden/GlowOverlay");
        C<PlatformProxy>("PlatformProxy").currentDevice = Device.Web;
        // The museum tablets' projector address: a name stubs/hosts.json points at the server stand-in.
        C<SmartFoxConnection>("SmartFoxConnection")._internalSurfaceIP = "surface.museum.example";
        // The wifi the device is on (the plugin that read it is not here): the museum's, so a visitor's phone is in range.
        typeof(SSIDProxy).GetField("_ssid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(C<SSIDProxy>("SSIDProxy"), "Exhibit Guest");
        // Made through TextAsset's non-public constructor with a name and text. If this text
        // reaches Application.ExternalEval, the pattern in Frames picks out AppController and
        // RecievedMessage and answers with the machine name.
        C<AppController>("AppController").asset = (TextAsset)Activator.CreateInstance(typeof(TextAsset),
            BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { "GetHostName",
            "u.getUnity().SendMessage(\"AppController\", \"RecievedMessage\", document.location.hostname);" }, null);
        Wire("DebugMenu/CheatsButton", "DebugMenu", "OnClickCheatsButton");

        // The views are inactive in the scene: each one's parts wake when it is first shown, as in Unity.
        const string V = "ViewManager/";
        // The view's root is made inactive; its children stay active themselves but do not wake
        // until the view is shown.
        Make(V + "MainMenuView", "!:MainMenuView,MainMenuAnimation", "/Glow:tk2dSprite", "/Logo/Logo:tk2dSprite",
            "/AimTXT@View:tk2dTextMesh,tk2dCameraAnchor,CMSTextSwapper", "/PlayButton@View=0,-500:ScaffoldingButton,BoxCollider");
        Anchor(V + "MainMenuView/AimTXT", tk2dBaseSprite.Anchor.LowerCenter, 0f, 100f);
        C<CMSTextSwapper>(V + "MainMenuView/AimTXT").ContentID = "main_menu_aim";
        // A scrolling starfield behind the menu, and the web page's animation trigger ("send Triggers trigger 0 1") on the logo
        // (inside the menu, so each shown copy's trigger drives that copy's logo).
        Make(V + "MainMenuView", "/Stars:MeshRenderer,ScrollUVCoords", "/Logo:Animation");
        C<MeshRenderer>(V + "MainMenuView/Stars").sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
        // Sets the amount that ScrollUVCoords works with, along x only.
        C<ScrollUVCoords>(V + "MainMenuView/Stars").Offset = new Vector2(0.001f, 0f);
        // Two clips: LogoIntro runs one second, and LogoPulse runs two seconds and loops.
        AnimationClip[] clips = { new AnimationClip { name = "LogoIntro", length = 1f }, new AnimationClip { name = "LogoPulse", length = 2f, wrapMode = WrapMode.Loop } };
        Array.ForEach(clips, clip => C<Animation>(V + "MainMenuView/Logo").AddClip(clip, clip.name));
        Make(V + "MainMenuView", "/Triggers:triggerGeneric");
        // The trigger's objects and animations are set separately, with the logo as its only
        // object and both clips as its animations.
        C<triggerGeneric>(V + "MainMenuView/Triggers").objects = new[] { G(V + "MainMenuView/Logo") };
        C<triggerGeneric>(V + "MainMenuView/Triggers").animations = clips;

        Make(V + "DrawingView", "!:DrawingView,LaunchSequenceAnimation,DrawingBackground",
            "/UI/AddWheelButton@View:CreateWheelButton,tk2dCameraAnchor", "/UI/AddWheelButton/_up/Sprite:tk2dSlicedSprite,BoxCollider",
            "/UI/AddWheelButton/_down:BoxCollider", "/UI/AddWheelButton/_inactive:BoxCollider", "/UI/AddWheelButton/WheelCount:tk2dTextMesh",
            "/UI/AddWheelButton/dock:tk2dSlicedSprite", "/UI/ToolTip@View:ToolTipDisplay,tk2dCameraAnchor",
            "/UI/ToolTip/ToolTipText:tk2dTextMesh", "/UI/BackButton@View:ScaffoldingButton,BoxCollider,tk2dCameraAnchor",
            "/UI/SendDataButton@View:ScaffoldingButton,BoxCollider,tk2dCameraAnchor",
            "/UI/ClearAllButton@View:ScaffoldingButton,BoxCollider,tk2dCameraAnchor", "/CarHolderObject",
            "/Engine=0,0,1:tk2dSprite,BoxCollider2D,DragableEngine", "/Engine/TutorialFingerDisplay:TutorialFingerDisplay",
            "/Engine/TutorialFingerDisplay/Finger:tk2dSprite,Trail", "/drawingArea/Area@View:tk2dSlicedSprite",
            "/LaunchingText@View:tk2dTextMesh,tk2dCameraAnchor", "/DrawPoints:DrawPoints,LineDrawer,PostShapeFilter");
        const string D = V + "DrawingView/";
        Anchor(D + "UI/AddWheelButton", tk2dBaseSprite.Anchor.MiddleRight, -150f, 0f);
        Anchor(D + "UI/ToolTip", tk2dBaseSprite.Anchor.LowerCenter, 0f, 100f);
        Anchor(D + "UI/BackButton", tk2dBaseSprite.Anchor.UpperLeft, 120f, -80f);
        Anchor(D + "UI/SendDataButton", tk2dBaseSprite.Anchor.LowerRight, -150f, 80f);
        Anchor(D + "UI/ClearAllButton", tk2dBaseSprite.Anchor.UpperRight, -300f, -80f);
        Anchor(D + "LaunchingText", tk2dBaseSprite.Anchor.LowerCenter, 0f, -70f);
        // The back button sends no message; it only requests MainMenuView.
        Wire(D + "UI/BackButton", null, "", "MainMenuView");
        C<DrawingBackground>(V + "DrawingView").layer = "Default";
        C<tk2dSprite>(D + "Engine").spriteSize = new Vector2(2f, 1f);
        C<TutorialFingerDisplay>(D + "Engine/TutorialFingerDisplay").Engine = G(D + "Engine").transform;
        C<TutorialFingerDisplay>(D + "Engine/TutorialFingerDisplay").TimeForMovement = 4;
        // 2688 by 1512 is a 16:9 area (2688 / 1512 = 1.78).
        C<tk2dSlicedSprite>(D + "drawingArea/Area").dimensions = new Vector2(2688f, 1512f);

        // Lines without components, such as the arrows, are bare objects that exist so the scripts
        // can find them by path.
        Make(V + "CooldownView", "!:CooldownView,CoolDownAnimation,DrawingBackground",
            "/BackButton@View:ScaffoldingButton,BoxCollider,tk2dCameraAnchor", "/EditorButton@View:ScaffoldingButton,BoxCollider,tk2dCameraAnchor",
            "/EditorButton/Arrow", "/EditorButton/Text:tk2dTextMesh", "/GatheringResources/Cog:tk2dSprite", "/RoverBox/CarHolder:tk2dSprite",
            "/OrderQueue@View:tk2dTextMesh", "/playerMarkerCurrent/playerMarkerBox/playerMarker/playerMarkerArrow:tk2dSprite",
            "/playerMarkerCurrent/playerMarkerBox/playerMarker/playerMarkerArrow/Icon:tk2dSprite", "/Arrows/arrow1", "/Arrows/arrow2",
            "/Arrows/arrow3", "/TopBackground");
        Anchor(V + "CooldownView/BackButton", tk2dBaseSprite.Anchor.UpperLeft, 120f, -80f);
        Anchor(V + "CooldownView/EditorButton", tk2dBaseSprite.Anchor.MiddleCenter, 0f, -200f);
        Wire(V + "CooldownView/BackButton", null, "", "MainMenuView");
        C<DrawingBackground>(V + "CooldownView").layer = "Default";

        // "@View" on the root puts every child made under it on View as well.
        Make(V + "ConnectingView", "!@View:ConnectingView", "/BodyTXT:tk2dTextMesh", "/Title:tk2dTextMesh",
            "/Button=0,-400:ScaffoldingButton,BoxCollider", "/Button/Text:tk2dTextMesh", "/Spinner");
        Make(V + "AttractorWarningView", "!@View:AttractorWarningView", "/countdownNUM:tk2dTextMesh", "/Title:tk2dTextMesh", "/BodyTXT:tk2dTextMesh");
        // Four debug buttons 400 units apart, from x = -600 to 600.
        Make(V + "DebugOverlayView", "!@View:DebugOverlayView", "/ClearPlayerPrefsButton=-600,0:ScaffoldingButton,BoxCollider",
            "/ReloadCMSDataButton=-200,0:ScaffoldingButton,BoxCollider", "/ResetCarButton=200,0:ScaffoldingButton,BoxCollider",
            "/ToggleSFSButton=600,0:ScaffoldingButton,BoxCollider", "/ToggleSFSButton/Label:tk2dTextMesh");
        Make(V + "DebugNotification", "!@View:DebugNotification");
        Make(V + "FadeOutOverlay", "!@View:FadeOutOverlay", "/Sprite:tk2dSlicedSprite", "/Tips:GameHelpDisplay",
            "/Tips/tipNumTXT:tk2dTextMesh", "/Tips/tipNumTXT/tipTXT:tk2dTextMesh");

        Make(V + "TerrainView", "!:TerrainView", "/BackButton@View:ScaffoldingButton,BoxCollider,tk2dCameraAnchor",
            "/Powerups@View:PowerupsManager", "/Powerups/Boost=1650,-850:BoostUI,ScaffoldingButton,BoxCollider", "/Powerups/Boost/Icon:tk2dSprite",
            "/Powerups/Hover=1300,-850:HoverUI,ScaffoldingButton,BoxCollider", "/Powerups/Hover/Icon:tk2dSprite",
            "/Powerups/HelpPopup:HelpBoxPopupDisplay", "/Powerups/HelpPopup/HelpPopupBG:tk2dSlicedSprite",
            "/Powerups/HelpPopup/HelpPopupBG/HelpText:tk2dTextMesh", "/Powerups/ErrorPopup:ErrorBoxPopupDisplay",
            "/Powerups/ErrorPopup/ErrorPopupBG:tk2dSlicedSprite", "/Powerups/ErrorPopup/ErrorPopupBG/HelpText:tk2dTextMesh",
            "/Highscore@View=0,900:HighscoreDisplay", "/Highscore/Score:tk2dTextMesh", "/Highscore/topRoverBox/BG:tk2dSlicedSprite",
            "/Track:GravelCreator,LevelSequencer", "/Parallax:ParallaxCamera,MeshMerger", "/Parallax/Hills:MeshFilter,MeshRenderer",
            "/FollowCar:FollowCar", "/CPUPlayers/CPU1:CPUPlayer", "/CPUPlayers/CPU2:CPUPlayer");
        const string T = V + "TerrainView/";
        Anchor(T + "BackButton", tk2dBaseSprite.Anchor.UpperLeft, 120f, -80f);
        // Each powerup button sends its message to its own object.
        Wire(T + "Powerups/Boost", T + "Powerups/Boost", "RunBoostEffect");
        Wire(T + "Powerups/Hover", T + "Powerups/Hover", "RunHoverEffect");
        C<MeshFilter>(T + "Parallax/Hills").mesh = Hills();
        C<MeshRenderer>(T + "Parallax/Hills").sharedMaterial = new Material(Shader.Find("Unlit/Vertex Colored"));
        C<MeshMerger>(T + "Parallax").meshFilters = new[] { C<MeshFilter>(T + "Parallax/Hills") };
        // If the component left this list null, Serialized has made it empty, so Add does not
        // fail.
        C<ParallaxCamera>(T + "Parallax").parallax.Add(G(T + "Parallax/Hills").transform);
        C<CPUPlayer>(T + "CPUPlayers/CPU1").playerID = 1;
        // The CPU rivals take player ids 1 and 2.
        C<CPUPlayer>(T + "CPUPlayers/CPU2").playerID = 2;
    }

    // A hill outline, five vertices in a fan of three triangles, coloured.
    static Mesh Hills()
    {
        Mesh m = new Mesh();
        // Vertices from bottom-left round to bottom-right, with the peak at (0,2).
        m.vertices = new[] { new Vector3(-20, -4), new Vector3(-20, -1), new Vector3(0, 2), new Vector3(20, -1), new Vector3(20, -4) };
        // Maps x from -20 to 20 onto u from 0 to 1, and y from -4 to 2 onto v from about 0 to 1.
        m.uv = m.vertices.Select(v => new Vector2(v.x / 40f + 0.5f, v.y / 6f + 0.67f)).ToArray();
        // Blends from dark purple at y = -4 to grey at the peak; y = -1 gives the halfway colour.
        m.colors = m.vertices.Select(v => Color.Lerp(new Color(0.2f, 0.1f, 0.3f, 1f), Color.grey, (v.y + 4) / 6)).ToArray();
        // The triangles are (0,1,2), (0,2,4) and (2,3,4).
        m.triangles = new[] { 0, 1, 2, 0, 2, 4, 2, 3, 4 };
        m.RecalculateNormals();
        return m;
    }

    // The network test screen (J17), a scene of its own.
    public static void NetworkTest()
    {
        // One object holds both the camera and the test component.
        Make("", "NetworkTest=0,0,-10:Camera,NetworkConnectionTest");
    }

    // What the projector's build sets: it starts on the terrain, with the CPU rover (id -1) that fills in for tablets.
    public static void ForMode(Mode mode)
    {
        // Every other mode leaves the scene as it was built.
        if (mode == Mode.MuseumProjector)
        {
            C<ViewManager>("ViewManager").startView = "TerrainView";
            // The base ends in "/", so this line has no leading slash; the object is added under
            // the existing CPUPlayers.
            Make("ViewManager/TerrainView/", "CPUPlayers/CPU0:CPUPlayer");
            // Id -1 keeps this rover apart from the rivals with ids 1 and 2.
            C<CPUPlayer>("ViewManager/TerrainView/CPUPlayers/CPU0").playerID = -1;
        }
    }
}
