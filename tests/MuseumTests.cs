using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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

// J13-J17: museum modes over the SmartFox server stand-in; the other end is a plain Sfs2X client.
public class MuseumTests : IDisposable
{
    // A tablet or projector played by the test: joins the lobby, keeps and answers the private messages it gets.
    class Peer
    {
        public readonly SmartFox Sfs = new SmartFox();
        public readonly List<string> Got = new List<string>();
        public Func<string, string> Answer = m => null;
        public int From;

        public Peer(string name, bool host)
        {
            Sfs.AddEventListener(SFSEvent.CONNECTION, e => Sfs.Send(new LoginRequest(name, "", "BasicExamples")));
            Sfs.AddEventListener(SFSEvent.LOGIN, e => Sfs.Send(new JoinRoomRequest("The Lobby")));
            Sfs.AddEventListener(SFSEvent.ROOM_JOIN, e => Sfs.Send(new SetUserVariablesRequest(new List<UserVariable> { new SFSUserVariable("Host", host.ToString().ToLower()) })));
            Sfs.AddEventListener(SFSEvent.PRIVATE_MESSAGE, e =>
            {
                if (e.Params["sender"] != Sfs.MySelf)
                {
                    From = ((User)e.Params["sender"]).Id;
                    string m = (string)e.Params["message"], d = (e.Params["data"] as ISFSObject)?.GetUtfString("message");
                    Got.Add(d == null ? m : m + " " + d);
                    string[] reply = Answer(m)?.Split(' ', 2);
                    if (reply != null)
                    {
                        Send(reply[0], reply.ElementAtOrDefault(1), From);
                    }
                }
            });
            Sfs.Connect("localhost", 9933);
            Peers.Add(this);
            Until(() => Sfs.MySelf?.ContainsVariable("Host") == true);
        }

        public void Send(string message, string data, int to)
        {
            SFSObject o = data == null ? null : new SFSObject();
            o?.PutUtfString("message", data);
            Sfs.Send(new PrivateMessageRequest(message, to, o));
        }
    }

    static readonly List<Peer> Peers = new List<Peer>();

    // Runs game time, letting the network (real time) answer, until the condition holds.
    static void Until(Func<bool> done)
    {
        for (DateTime end = DateTime.Now.AddSeconds(10); !done(); Thread.Sleep(10))
        {
            Assert.True(DateTime.Now < end, "timed out");
            Program.Run("wait 0.1");
            Peers.ForEach(p => p.Sfs.ProcessEvents());
        }
    }

    // Nobody stays in the lobby to answer another test's players.
    public void Dispose()
    {
        Object.FindObjectOfType<SmartFoxConnection>()?.Disconnect();
        Peers.ForEach(p => p.Sfs.Disconnect());
        Peers.Clear();
        NoHostLeft();
    }

    // The server drops a closed client a moment later: until then the game could take it for the host.
    static void NoHostLeft()
    {
        Peer look = new Peer("", false);
        Until(() => look.Sfs.RoomList[0].UserList.All(u => u == look.Sfs.MySelf || u.GetVariable("Host")?.GetStringValue() != "true"));
        look.Sfs.Disconnect();
        Peers.Remove(look);
    }

    static SmartFoxConnection Start(Mode? mode)
    {
        Engine.Reset();
        NoHostLeft();
        Program.Start(mode);
        Program.Run("wait 2");
        SmartFoxConnection sfs = Object.FindObjectOfType<SmartFoxConnection>();
        Until(() => mode == null || sfs.connected);
        return sfs;
    }

    static AbstractView Screen() => Object.FindObjectOfType<ViewManager>().CurrentScreen;

    static bool Overlay<T>() => Object.FindObjectOfType<ViewManager>().GetCurrentOverlays().ContainsKey(typeof(T));

    static string Text(string path) => GameObject.Find(path).GetComponent<tk2dTextMesh>().text;

    // A museum player with a projector to answer it: the play button registers it for the drawing screen.
    static Peer Drawing(Mode mode, string launchReply = null)
    {
        SmartFoxConnection sfs = Start(mode);
        Peer projector = new Peer("", true);
        projector.Answer = m => m.StartsWith("Register") ? "MessageRegisteredNewPlayer playerSurface1"
            : m == "MessageCreateCar" && launchReply != null ? "MessageRecieved" : m == "MessageLaunched" ? launchReply : null;
        // The game registers only once it is in the lobby and sees the host there.
        Until(() => sfs.IsThereAHost());
        Program.Run("tap PlayButton");
        Until(() => Screen() is DrawingView && projector.Got.Count > 0);
        return projector;
    }

    static void Send()
    {
        Until(() => Screen() is DrawingView);
        // A freshly shown view's tools start on the next frames.
        Program.Run("wait 0.1");
        DrawingTests.Stroke(960f, 540f, 250f);
        Program.Run("wait 2");
        Program.Run("drag 0 1770 540 850 420 20");
        Program.Run("wait 2");
        Program.Run("tap SendDataButton");
    }

    [Fact]
    public void TabletRegistersSendsAndShowsQueueIconAndDeathThenEditorTwice()
    {
        Peer projector = Drawing(Mode.MuseumTablet, "MessageUpdateQueue 0");
        const string C = "ViewManager/CooldownView/", I = C + "playerMarkerCurrent/playerMarkerBox/playerMarker/playerMarkerArrow/Icon";
        for (int round = 1; round <= 2; round++)
        {
            Send();
            Until(() => Screen() is CooldownView && projector.Got.Count(m => m == "MessageLaunched") == round);
            Assert.Equal("RegisterNewSurfacePlayer", projector.Got[0]);
            Assert.Equal("playerSurface1", projector.Sfs.UserManager.GetUserById(projector.From).GetVariable("PlayerID").GetStringValue());
            Until(() => Text(C + "OrderQueue") == "Position in queue: 1");

            projector.Send("MessageCarCreated", "1", projector.From);
            Until(() => GameObject.Find(I) && GameObject.Find(I).GetComponent<tk2dSprite>().CurrentSpriteName == "vt_playerSymbol_1");
            projector.Send("MessageCarDied", projector.Got.Last(m => m.StartsWith("MessageCreateCar ")).Substring(17), projector.From);
            Until(() => Text(C + "EditorButton/Text") == "Your rover died. Build a new one");
            Program.Run("wait 1");
            Program.Run("tap EditorButton");
            Until(() => Screen() is DrawingView);
        }
    }

    [Fact]
    public void ProjectorIsHostRacesTabletRoversQueuesMobilesAndTellsEachSender()
    {
        SmartFoxConnection sfs = Start(Mode.MuseumProjector);
        GameEngine engine = Object.FindObjectOfType<GameEngine>();
        Assert.Equal(0.9f, GameObject.Find("TerrainCamera").GetComponent<Camera>().rect.height);
        Peer tablet = new Peer("PlayerSurface2", false);
        Until(() => sfs.IsThereAHost());
        int host = sfs.HostIndex;
        string car = RaceTests.Rover("PlayerSurface2");
        tablet.Send("RegisterNewSurfacePlayer", null, host);
        tablet.Send("MessageCreateCar", car, host);
        tablet.Send("MessageLaunched", null, host);
        Until(() => tablet.Got.Count == 3);
        Assert.Equal(new[] { "MessageRegisteredNewPlayer PlayerSurface2", "MessageRecieved", "MessageCarCreated 1" }, tablet.Got);
        Program.Run("wait 4");
        Until(() => tablet.Got.Contains("MessageCarDied " + car));
        // A Guest name's last digit picks the slot, counting round the five (the projector is Guest#0).
        Assert.Equal("playerSurface1", engine.RegisterNewSurfacePlayer(90, "Guest#1"));
        Assert.Equal("playerSurface4", engine.RegisterNewSurfacePlayer(92, "Guest#4"));
        Assert.Equal("playerSurface5", engine.RegisterNewSurfacePlayer(91, "Guest#10"));
        Assert.Equal("playerSurface2", engine.RegisterNewSurfacePlayer(93, "Guest#7"));

        // The CPU rover fills in; with it three mobile rovers race and the fourth waits first in the queue.
        CMSProxy.Instance.GetConfigVO().timeSpentStillTillDeath = 100f;
        CMSProxy.Instance.GetConfigVO().timeToWaitBeforeCarDistanceIsChecked = 100f;
        Until(() => engine.GetCarForPlayerID("PlayerMobile1") != null);
        Peer[] mobiles = Enumerable.Range(0, 4).Select(i => new Peer("", false)).ToArray();
        foreach (Peer m in mobiles)
        {
            m.Send("RegisterNewMobilePlayer", null, host);
            Until(() => m.Got.Count > 0);
            m.Send("MessageCreateCar", RaceTests.Rover(m.Got[0].Split(' ')[1]), host);
            m.Send("MessageLaunched", null, host);
            Until(() => m.Got.Count > 2);
        }
        Until(() => mobiles.Take(3).All(m => m.Got[2] == "MessageUpdateQueue EMPTY" && m.Got.Count == 4));
        Assert.Equal("MessageUpdateQueue 0", mobiles[3].Got.Last());

        // A tablet's MessageRemoveCar takes its rover off; the queued one goes on with its icon (the CPU has 1).
        mobiles[0].Send("MessageRemoveCar", null, host);
        Until(() => mobiles[3].Got.Contains("MessageUpdateQueue EMPTY") && mobiles[3].Got.Last() == "MessageCarCreated 2");
    }

    // A phone that joins after a tablet has left gets an id of its own, not that of a phone still playing.
    [Fact]
    public void MobileJoiningAfterATabletLeftGetsAnIdOfItsOwn()
    {
        SmartFoxConnection sfs = Start(Mode.MuseumProjector);
        Peer tablet = new Peer("", false), first = new Peer("", false), second = new Peer("", false);
        Until(() => sfs.IsThereAHost());
        tablet.Send("RegisterNewSurfacePlayer", null, sfs.HostIndex);
        first.Send("RegisterNewMobilePlayer", null, sfs.HostIndex);
        Until(() => tablet.Got.Count == 1 && first.Got.Count == 1);
        // Each keeps the id it was given in its user variable, as the game does.
        tablet.Sfs.Send(new SetUserVariablesRequest(new List<UserVariable> { new SFSUserVariable("PlayerID", tablet.Got[0].Split(' ')[1]) }));
        Program.Run("sleep 0.5");
        string left = tablet.Sfs.MySelf.Name;
        tablet.Sfs.Disconnect();
        Until(() => first.Sfs.RoomList[0].UserList.All(u => u.Name != left));
        Program.Run("sleep 0.5");

        second.Send("RegisterNewMobilePlayer", null, sfs.HostIndex);
        Until(() => second.Got.Count == 1);
        Assert.StartsWith("MessageRegisteredNewPlayer PlayerMobile", second.Got[0]);
        Assert.NotEqual(first.Got[0], second.Got[0]);
    }

    [Fact]
    public void IdleTabletWarnsCountsDownAndGoesToMenuWhileTouchHoldsIt()
    {
        Drawing(Mode.MuseumTablet);
        Program.Run("press 0 100 100");
        Program.Run("release 0");
        Program.Run("wait 59.5");
        Assert.False(Overlay<AttractorWarningView>());
        Program.Run("wait 1");
        Assert.Equal("Are you still there?", Text("ViewManager/AttractorWarningView/Title"));
        string count = Text("ViewManager/AttractorWarningView/countdownNUM");
        Program.Run("wait 2");
        Assert.Equal(int.Parse(count) - 2, int.Parse(Text("ViewManager/AttractorWarningView/countdownNUM")));

        Program.Run("press 0 100 100");
        Program.Run("wait 15");
        Assert.IsType<DrawingView>(Screen());
        Program.Run("release 0");
        Program.Run("wait 1");
        Assert.False(Overlay<AttractorWarningView>());
        Program.Run("wait 70");
        Assert.True(Screen() is MainMenuView && !Overlay<AttractorWarningView>());
    }

    // J16: lag over 400 ms, or a launch the projector never answers, opens the error overlay; its button leads to the menu.
    [Fact]
    public void LagOrUnansweredLaunchOpensErrorOverlayThenMenu()
    {
        Peer projector = Drawing(Mode.SinglePlayerMuseum);
        Assert.Equal("RegisterNewMobilePlayer", projector.Got[0]);
        foreach (int lag in new[] { 300, 500 })
        {
            Object.FindObjectOfType<SmartFoxConnection>().OnPingPong(new BaseEvent(SFSEvent.PING_PONG, new Dictionary<string, object> { { "lagValue", lag } }));
            Program.Run("wait 1");
            Assert.Equal(lag > 400, Overlay<ConnectingView>());
        }
        ErrorToMenu();
        Program.Run("tap PlayButton");
        Send();
        Until(() => Overlay<ConnectingView>() && projector.Got.Any(m => m.StartsWith("MessageCancelLastCarSent {")));
        ErrorToMenu();
    }

    static void ErrorToMenu()
    {
        Assert.Equal("Network error", Text("ViewManager/ConnectingView/Title"));
        Program.Run("tap Button");
        // The button restarts the connection: back in the lobby with the host before the next launch.
        Until(() => Screen() is MainMenuView && !Overlay<ConnectingView>() && Object.FindObjectOfType<SmartFoxConnection>().IsThereAHost());
    }

    [Fact]
    public void NetworkTestScreenConnectsJoinsPingsTenTimesAndShowsTheAverage()
    {
        Start(null);
        Program.Run("load NetworkTest");
        Program.Run("gui Start connection test");
        Until(() => GUI.Drawn.Any(d => d.Contains("Average ping time")));
        string status = GUI.Drawn.First(d => d.StartsWith("Label: "));
        Assert.StartsWith("Label: Connected! \nLogged into server successfully \nJoined the correct room", status);
        Assert.Equal(10, status.Split("MessageConnectionAlive Ping").Length - 1);
    }
}
