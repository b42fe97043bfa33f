using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Scaffolding;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// J10 content refresh, J11 sound, J12 debug overlay, against the content pipeline and SmartFox stand-ins.
public class ContentSoundDebugTests : System.IDisposable
{
    // Nobody stays in the lobby to answer another test's players.
    public void Dispose()
    {
        Object.FindObjectOfType<SmartFoxConnection>()?.Disconnect();
    }

    static ViewManager Start(Mode? mode = null)
    {
        Engine.Reset();
        Program.Start(mode);
        Program.Run("wait 2");
        return Object.FindObjectOfType<ViewManager>();
    }

    // Frames in real time (the network's) until the condition holds.
    static void Until(Func<bool> done, Action each = null)
    {
        for (DateTime end = DateTime.Now.AddSeconds(10); !done(); Program.Run("sleep 0.05"))
        {
            Assert.True(DateTime.Now < end, "timed out");
            each?.Invoke();
        }
    }

    static WWWForm Entry(string key, string value)
    {
        WWWForm form = new WWWForm();
        form.AddField("key", key);
        form.AddField("value", value);
        return form;
    }

    [Fact]
    public void ReloadButtonBringsUploadedTextAndServedConfigIntoForce()
    {
        Start();
        tk2dTextMesh aim = GameObject.Find("ViewManager/MainMenuView/AimTXT").GetComponent<tk2dTextMesh>();
        Assert.Equal("Draw a rover, give it wheels and see how far it can go.", aim.text);
        string text = "Aim " + Guid.NewGuid();
        Assert.True(CMSLoader.SentNewEntryToServer(Entry("main_menu_aim", text)));
        ConfigVO before = CMSProxy.Instance.GetConfigVO();
        int loaded = 0;
        CMSProxy.Instance.OnConfigDataLoaded += s => loaded++;

        Program.Run("tap CheatsButton");
        Program.Run("tap ReloadCMSDataButton");
        Until(() => aim.text == text && loaded == 1);
        Assert.NotSame(before, CMSProxy.Instance.GetConfigVO());
        Assert.Equal(4, CMSProxy.Instance.GetConfigVO().defaultWheelCap);
        Assert.Equal(Difficulty.Hard, CMSProxy.Instance.GetLevels()[2].difficulty);
    }

    [Fact]
    public void EditorFetchAndUploadWithTheContentPipelineUnreachableFailAndKeepTheContent()
    {
        Start();
        string saved = Path.Combine(Application.dataPath, "Resources", "CMS", "Content.json.txt"), content = File.ReadAllText(saved);
        // The host map read again from a file that sends the content pipeline's name to a closed port.
        FieldInfo map = typeof(StandIn.HostMap).GetField("_map", BindingFlags.NonPublic | BindingFlags.Static);
        string hosts = Environment.GetEnvironmentVariable("STANDIN_HOSTS"), unreachable = Path.Combine(Application.persistentDataPath, "unreachable.json");
        File.WriteAllText(unreachable, "{ \"contentpipeline.example\": { \"host\": \"127.0.0.1\", \"port\": 1 } }");
        Environment.SetEnvironmentVariable("STANDIN_HOSTS", unreachable);
        map.SetValue(null, null);
        try
        {
            Program.Run("cms fetch");
            Assert.False(CMSLoader.SentNewEntryToServer(Entry("main_menu_aim", "Aim")));
        }
        finally
        {
            Environment.SetEnvironmentVariable("STANDIN_HOSTS", hosts);
            map.SetValue(null, null);
        }
        Assert.Equal(content, File.ReadAllText(saved));
    }

    static AudioSource Playing(string clip)
    {
        return Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>().SingleOrDefault(s => s.isPlaying && s.clip.name == clip);
    }

    [Fact]
    public void SoundsStartLoopFadeCrossfadeAndStop()
    {
        Start();
        Program.Run("tap PlayButton");
        Program.Run("wait 3");
        Assert.True(Playing("tablet_bg").loop);
        Assert.Equal(0.5f, Playing("tablet_bg").volume, 3);

        SoundProxy.PlaySFX("button", 1f, 0f, true);
        SoundProxy.PlaySFXOnce("button");
        SoundProxy.PlaySFX("error");
        SoundProxy.PlaySFX("launch", 1f, 1f);
        SoundProxy.ChangePitchOfClip("button", 2f);
        Program.Run("wait 1.2");
        Assert.Equal(0.9f, Playing("button").time, 2);
        Assert.Equal(0.2f, Playing("launch").time, 2);
        Assert.NotNull(Playing("error"));
        Program.Run("wait 0.4");
        Assert.Null(Playing("error"));

        SoundProxy.FadeOutSFX("button");
        SoundProxy.PlayMusic("terrain_bg");
        Program.Run("wait 0.05");
        Assert.InRange(Playing("button").volume, 0.01f, 0.99f);
        Program.Run("wait 2.5");
        Assert.Null(Playing("button"));
        Assert.Null(Playing("tablet_bg"));
        Assert.Equal(0.5f, Playing("terrain_bg").volume, 3);
        SoundProxy.StopMusic("terrain_bg");
        Assert.Null(Playing("terrain_bg"));

        // Two plays of one effect overlap and the first ends: the other copy's volume still changes and fades.
        SoundProxy.PlaySFX("error");
        Program.Run("wait 0.5");
        SoundProxy.PlaySFX("error");
        Program.Run("wait 1.2");
        SoundProxy.ChangeVolumeOfClip("error", 0.5f);
        Assert.Equal(0.5f, Playing("error").volume, 3);
        SoundProxy.FadeOutSFX("error");
        Program.Run("wait 0.2");
        Assert.Null(Playing("error"));

        SoundProxy.PlayMusic("terrain_bg", 0.5f, 1f);
        Program.Run("wait 1.2");
        Assert.Equal(0.2f, Playing("terrain_bg").time, 2);
    }

    [Fact]
    public void CheatsButtonOpensOverlayWhoseButtonsClearPrefsAndSwitchServer()
    {
        ViewManager views = Start();
        PlayerPrefs.SetString("DebugTest", "1");
        Storage.Instance.SetString("DebugTest", "1");
        Program.Run("tap CheatsButton");
        Assert.True(views.GetCurrentOverlays().ContainsKey(typeof(DebugOverlayView)));
        tk2dTextMesh label = GameObject.Find("ViewManager/DebugOverlayView/ToggleSFSButton/Label").GetComponent<tk2dTextMesh>();
        Assert.Equal("Using SFS:\nlive.game-server.example", label.text);
        Program.Run("tap ToggleSFSButton");
        Assert.Equal("Using SFS:\nstaging.game-server.example", label.text);
        Program.Run("tap ClearPlayerPrefsButton");
        Assert.Equal("", PlayerPrefs.GetString("DebugTest"));
        Assert.False(Storage.Instance.HasKey("DebugTest"));

        Assert.False(CMSLoader.SentNewEntryToServer(Entry("", "no key")));
        Assert.Contains(Object.FindObjectOfType<DebugMenu>().Logs, l => l.type == LogType.Error && l.message.Contains("400"));
        Program.Run("tap CheatsButton");
        Program.Run("wait 1");
        Assert.Empty(views.GetCurrentOverlays());
    }

    [Fact]
    public void ResetCarButtonTellsTheMuseumHostToRemoveTheCar()
    {
        List<string> got = new List<string>();
        SmartFox host = new SmartFox();
        host.AddEventListener(SFSEvent.CONNECTION, e => host.Send(new LoginRequest("", "", "BasicExamples")));
        host.AddEventListener(SFSEvent.LOGIN, e => host.Send(new JoinRoomRequest("The Lobby")));
        host.AddEventListener(SFSEvent.ROOM_JOIN, e => host.Send(new SetUserVariablesRequest(new List<UserVariable> { new SFSUserVariable("Host", "true") })));
        host.AddEventListener(SFSEvent.PRIVATE_MESSAGE, e =>
        {
            User from = (User)e.Params["sender"];
            got.Add((string)e.Params["message"]);
            if (got.Last() == "RegisterNewSurfacePlayer")
            {
                SFSObject id = new SFSObject();
                id.PutUtfString("message", "PlayerSurface1");
                host.Send(new PrivateMessageRequest("MessageRegisteredNewPlayer", from.Id, id));
            }
        });
        host.Connect("localhost", 9933);
        try
        {
            ViewManager views = Start(Mode.MuseumTablet);
            Until(() => Object.FindObjectOfType<SmartFoxConnection>().IsThereAHost(), host.ProcessEvents);
            Program.Run("tap PlayButton");
            Until(() => views.CurrentScreen is DrawingView && views.GetCurrentOverlays().Count == 0, host.ProcessEvents);
            Program.Run("tap CheatsButton");
            Program.Run("tap ResetCarButton");
            Until(() => got.Contains("MessageRemoveCar"), host.ProcessEvents);
        }
        finally
        {
            host.Disconnect();
        }
    }
}
