using System.IO;
using Scaffolding;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Saved data (PlayerPrefs) and a copy of the Assets folder's Resources, which the tools save into, live in a folder
// of the tests' own, not the player's or the checkout; the server replacements start here, or the ones already
// running on their ports are used.
static class TestSetup
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Init()
    {
        string tests = Path.Combine(Path.GetTempPath(), "rover-tests");
        System.Environment.SetEnvironmentVariable("UNITY_PERSISTENT_PATH", tests);
        Try(() => new SmartFoxServer(9933, 0).Start());
        Try(() => new HttpServer(8081, new Leaderboard().Handle).Start());
        Try(() => new HttpServer(8082, new ContentPipeline(Path.Combine(Application.dataPath, "..", "stubs", "servers", "data")).Handle).Start());
        string assets = Path.Combine(tests, "Assets");
        if (Directory.Exists(assets))
        {
            Directory.Delete(assets, true);
        }
        foreach (string file in Directory.GetFiles(Path.Combine(Application.dataPath, "Resources"), "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(assets, Path.GetRelativePath(Application.dataPath, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        System.Environment.SetEnvironmentVariable("UNITY_DATA_PATH", assets);
    }

    static void Try(System.Action start)
    {
        try
        {
            start();
        }
        catch (System.Exception e) when (e is System.Net.HttpListenerException || e is System.Net.Sockets.SocketException)
        {
        }
    }
}

// J1: splash, SceneMain, main menu with its logo animation, play leads to the drawing screen.
public class StartTests
{
    [Fact]
    public void SplashLoadsMainMenuAndPlayOpensDrawing()
    {
        Engine.Reset();
        Program.Start(null);
        Program.Run("wait 2");

        ViewManager views = Object.FindObjectOfType<ViewManager>();
        Assert.IsType<MainMenuView>(views.CurrentScreen);
        tk2dSprite logo = GameObject.Find("ViewManager/MainMenuView/Logo/Logo").GetComponent<tk2dSprite>();
        float alpha = logo.color.a;
        Program.Run("wait 1");
        Assert.NotEqual(alpha, logo.color.a);
        Assert.Contains(Analytics.gua.Events, e => e.Action == "ApplicationLoadedWeb");

        Program.Run("tap PlayButton");
        Program.Run("wait 3");
        Assert.IsType<DrawingView>(views.CurrentScreen);
        Assert.Equal("Draw a body around the engine.", GameObject.Find("ViewManager/DrawingView/UI/ToolTip/ToolTipText").GetComponent<tk2dTextMesh>().text);
    }

    [Fact]
    public void CMSProxyServesConfigLevelsAndStrings()
    {
        Engine.Reset();
        CMSProxy proxy = new GameObject("CMS").AddComponent<CMSProxy>();

        Assert.Equal(4, proxy.GetConfigVO().defaultWheelCap);
        Assert.Equal(Difficulty.Hard, proxy.GetLevels()[2].difficulty);
        Assert.Equal("! MISSING !", proxy.GetLocalisedString("no_such_key"));
    }
}
