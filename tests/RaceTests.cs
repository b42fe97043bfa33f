/*
 * Tests the drawing-to-race launch and GameEngine's race rules: queueing, death checks, colours,
 * icons and registration. Drawing resets the engine, starts single-player mode and taps Play to
 * reach the drawing view. Terrain hands rover JSON to the terrain view the way the drawing view
 * does, then switches to that view. Rover returns the Buggy CPU vehicle's text with its player ID
 * swapped. PowerupTests and ToolsTests reuse these helpers, and most race tests queue their own
 * rovers on a terrain opened with no player rover.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Scaffolding;
using UnityEngine;
using Xunit;

// J6 send / launch, J7 race; GameEngine's rules: queueing, death checks, colours and icons, registration.
public class RaceTests : System.IDisposable
{
    // Nobody stays in the lobby to answer another test's players.
    public void Dispose()
    {
        // The null-conditional skips tests that never created a SmartFoxConnection.
        Object.FindObjectOfType<SmartFoxConnection>()?.Disconnect();
    }

    internal static string Rover(string playerID)
    {
        // Every PlayerSurface1 in the Buggy text is replaced, so passing PlayerSurface1 returns it
        // unchanged.
        return ((TextAsset)Resources.Load("CPUVehicles/Buggy")).text.Replace("PlayerSurface1", playerID);
    }

    internal static DrawingView Drawing()
    {
        // The splash gets 2 s to reach the main menu, and the transition gets 3 s to reach the
        // drawing view before it is looked up.
        Engine.Reset();
        Program.Start(Mode.SinglePlayer);
        Program.Run("wait 2");
        Program.Run("tap PlayButton");
        Program.Run("wait 3");
        return Object.FindObjectOfType<DrawingView>();
    }

    // The terrain shown the way DrawingView sends a rover to it; CPU players removed unless kept.
    internal static GameEngine Terrain(string json, bool cpus = false, DrawingView drawing = null)
    {
        // PowerupTests passes its own drawing so it can clear storage between reaching the drawing
        // screen and opening the race.
        drawing = drawing ?? Drawing();
        if (!cpus)
        {
            // DestroyImmediate removes the CPU players before the terrain view is requested, so no
            // CPU rover joins.
            Object.DestroyImmediate(drawing.transform.parent.Find("TerrainView/CPUPlayers").gameObject);
        }
        // The JSON goes under the SinglePlayerVehicleData key; tests calling Terrain(null) send no
        // rover and queue their own afterwards.
        SObject data = new SObject();
        data.AddString(DataKeys.SinglePlayerVehicleData.ToString(), json);
        drawing.SendDataToView<TerrainView>(data);
        drawing.RequestView<TerrainView>();
        Program.Run("wait 2");
        return Object.FindObjectOfType<GameEngine>();
    }

    static void Move(CarVO car, float x, float y)
    {
        // A y of 0 keeps the current height; for example, Move(car, 0.1, -30) shifts the rover 0.1
        // right and puts it at y -30.
        car.transform.position = new Vector3(car.transform.position.x + x, y == 0f ? car.transform.position.y : y, 0f);
    }

    [Fact]
    public void SendSavesRoverAsJsonAndLaunchesItOntoTerrain()
    {
        Drawing();
        // Draws a closed loop of radius 250 around (960, 540). It starts at angle 0, which is
        // (1210, 540), and takes 40 steps of π/20, so the last step returns to angle 2π.
        Program.Run("press 0 1210 540");
        for (int i = 1; i <= 40; i++)
        {
            Program.Run("move 0 " + (int)(960 + 250 * Mathf.Cos(i * Mathf.PI / 20)) + " " + (int)(540 + 250 * Mathf.Sin(i * Mathf.PI / 20)));
        }
        Program.Run("release 0");
        Program.Run("wait 2");
        // A second gesture; the saved JSON must then hold exactly one Circle1 with a two-number
        // position.
        Program.Run("drag 0 1770 540 850 420 20");
        Program.Run("wait 2");
        // Recorded before launch so the test can check that going back restores the button's
        // place.
        Vector3 backAt = GameObject.Find("ViewManager/DrawingView/UI/BackButton").transform.position;
        Program.Run("tap SendDataButton");
        Program.Run("wait 0.5");
        Assert.Equal("Launching your rover...", GameObject.Find("LaunchingText").GetComponent<tk2dTextMesh>().text);
        Program.Run("wait 3");

        DrawingModel model = Object.FindObjectOfType<DrawingModel>();
        Dictionary<string, object> json = (Dictionary<string, object>)MiniJSON.Json.Deserialize(model.CarJson);
        // MiniJSON gives a list for each key, so each value is read as List<object>.
        Assert.Equal("PlayerSurface1", ((List<object>)json["PlayerID"])[0]);
        Assert.True(((List<object>)json["DrawnObject"]).Count > 20);
        Assert.Single((List<object>)json["Circle1"]);
        Assert.Equal(2, ((List<object>)json["Circle1Position"]).Count);
        Assert.IsType<TerrainView>(Object.FindObjectOfType<ViewManager>().CurrentScreen);
        CarVO car = Object.FindObjectOfType<GameEngine>().GetCarForPlayerID("PlayerSurface1");
        Assert.Equal(model.CarJson, car.json);
        // No Pro licence, no image effects: no captured image, the rover comes back from the capture camera.
        Assert.Null(car.transform.Find("CarPlaneGlow"));
        Assert.NotEqual(-2000f, car.transform.position.y);

        Program.Run("tap BackButton");
        Program.Run("wait 2");
        Assert.IsType<DrawingView>(Object.FindObjectOfType<ViewManager>().CurrentScreen);
        // After going back, the last built rover is reparented under the drawing view and active
        // again.
        Assert.Equal(GameObject.Find("ViewManager/DrawingView").transform, model.LastCar.transform.parent);
        Assert.True(model.LastCar.activeInHierarchy);
        // The launch layout is undone: buttons back in place, drawing area shown again.
        Assert.Equal(backAt, GameObject.Find("ViewManager/DrawingView/UI/BackButton").transform.position);
        Assert.Equal(Color.white, GameObject.Find("ViewManager/DrawingView/drawingArea/Area").GetComponent<tk2dSlicedSprite>().color);
    }

    [Fact]
    public void RoverRacesAgainstCpuGainsDistanceAndDiesWhenStill()
    {
        // CPU players are kept here, so PlayerMobile1 can join later.
        GameEngine engine = Terrain(Rover("PlayerSurface1"), true);
        CarVO car = engine.GetCarForPlayerID("PlayerSurface1");
        Assert.Equal(2, car.GetComponentsInChildren<Wheel>().Length);
        Assert.Contains(GameObject.Find("ViewManager/TerrainView/Track").GetComponentsInChildren<PolygonCollider2D>(), c => c.name.StartsWith("TrackPiece"));

        // Three moves of 10 units, each lifting the rover to y 2; after 30 units of travel, the
        // distance reads 3 to two decimals and shows zero-padded to five digits.
        for (int i = 0; i < 3; i++)
        {
            Move(car, 10f, 2f);
            Program.Run("wait 0.5");
        }
        Assert.Equal(3f, car.distance, 2);
        Assert.Equal("00003", car.transform.Find("PlayerMaker/distance").GetComponent<tk2dTextMesh>().text);
        // The player's rover leads, and the terrain camera has followed it past x 10.
        Assert.Same(car, engine.LeadCar);
        Assert.True(GameObject.Find("TerrainCamera").transform.position.x > 10f);

        // With the default timers the now-still rover is gone 3.5 s later and a CPU rover comes a
        // second after. After 7 s more the old CarVO is destroyed, which Unity's overloaded ==
        // reports as null.
        Program.Run("wait 3.5");
        Assert.Null(engine.GetCarForPlayerID("PlayerSurface1"));
        Program.Run("wait 1");
        Assert.NotNull(engine.GetCarForPlayerID("PlayerMobile1"));
        Program.Run("wait 7");
        Assert.True(car == null);

        Program.Run("tap BackButton");
        Program.Run("wait 2");
        Assert.IsType<DrawingView>(Object.FindObjectOfType<ViewManager>().CurrentScreen);
    }

    /// <summary>
    /// Each case moves the rover step units per 1/60 s frame. 0.06 × 60 = 3.6 units a second fails
    /// the distance check by 5.1 s, while 0.2 × 60 = 12 passes it. The still cases at 2.8 s and 3.1
    /// s fall either side of the stillness limit.
    /// </summary>
    [Theory]
    [InlineData(0f, 0f, 2.8f, true)]      // still, within timeSpentStillTillDeath
    [InlineData(0f, 0f, 3.1f, false)]     // still too long
    [InlineData(0.1f, -30f, 0.1f, false)] // fell below -25
    [InlineData(0.06f, 0f, 5.1f, false)]  // too little distance by the distance check
    [InlineData(0.2f, 0f, 5.1f, true)]
    public void DeathChecks(float step, float y, float seconds, bool alive)
    {
        GameEngine engine = Terrain(null);
        engine.AddCarToQueue(Rover("PlayerSurface1"), "PlayerSurface1");
        // 0.1 s lets the queued rover be built before it is looked up.
        Program.Run("wait 0.1");
        CarVO car = engine.GetCarForPlayerID("PlayerSurface1");
        // Each loop runs one frame through Engine.Step, so 5.1 s is about 306 frames.
        for (float t = 0f; t < seconds; t += 1f / 60f)
        {
            Move(car, step, y);
            Engine.Step();
        }
        Assert.Equal(alive, engine.GetCarForPlayerID("PlayerSurface1") != null);
    }

    // The track streams on from however few chunk files there are, each of them taking its turn.
    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void TrackStreamsEveryChunkWhenThereAreOnlyOneOrTwo(int chunks)
    {
        // The files are taken in ordinal name order, so the same one or two chunks are kept on
        // every run.
        string dir = Application.dataPath + "/Resources/LevelFiles", aside = dir + "Aside";
        string[] files = Directory.GetFiles(dir).OrderBy(f => f, System.StringComparer.Ordinal).ToArray();
        Directory.CreateDirectory(aside);
        // All files but the first chunks ones are moved to a sibling Aside folder, so the loader
        // sees only one or two files.
        files.Skip(chunks).ToList().ForEach(f => File.Move(f, Path.Combine(aside, Path.GetFileName(f))));
        try
        {
            Terrain(null);
            PolygonCollider2D[] track = GameObject.Find("ViewManager/TerrainView/Track").GetComponentsInChildren<PolygonCollider2D>();
            // Pieces at or right of x 0 are the track ahead. At least three must exist, so with
            // one or two files the names repeat, and the distinct names must be exactly the kept
            // files' names without .asset.json.
            string[] ahead = track.Where(c => c.name.StartsWith("TrackPiece") && c.transform.position.x >= 0f).Select(c => c.name).ToArray();
            Assert.True(ahead.Length >= 3);
            Assert.Equal(files.Take(chunks).Select(f => Path.GetFileName(f).Replace(".asset.json", "")).OrderBy(n => n), ahead.Distinct().OrderBy(n => n));
        }
        finally
        {
            // Runs even when an assertion fails, so later tests stream from the full chunk set.
            files.Skip(chunks).ToList().ForEach(f => File.Move(Path.Combine(aside, Path.GetFileName(f)), f));
        }
    }

    // Gravel asked for before its Start builds the pebble pool once, and drops a pebble there.
    [Fact]
    public void GravelAskedForBeforeStartBuildsOnePoolAndDrops()
    {
        Engine.Reset();
        Program.Start(Mode.SinglePlayer);
        Program.Run("wait 2");
        // CreateGravel runs in the same frame as AddComponent, before the component's Start.
        GravelCreator gravel = new GameObject("Gravel").AddComponent<GravelCreator>();
        gravel.CreateGravel(new List<Vector3> { new Vector3(3f, 2f, 0f) });
        Program.Run("wait 0.5");
        Assert.Equal(100, gravel.transform.childCount);
        // Exactly one pooled pebble is active, and it sits at the requested point.
        Assert.Single(gravel.GetComponentsInChildren<Rigidbody2D>(), r => r.gameObject.activeSelf && r.transform.position == new Vector3(3f, 2f, 0f));
    }

    [Fact]
    public void MobileRoversQueueForFourPlacesAndTakeFreeIcons()
    {
        GameEngine engine = Terrain(null);
        CMSProxy.Instance.GetConfigVO().timeSpentStillTillDeath = 100f;
        CMSProxy.Instance.GetConfigVO().timeToWaitBeforeCarDistanceIsChecked = 100f;
        List<string> built = new List<string>();
        // Collects one entry each time the engine builds a queued rover.
        engine.EventBuildNextCar += built.Add;

        // Six rovers are queued, but only five are built: the surface rover and four mobile ones,
        // with the fifth mobile rover left waiting.
        engine.AddCarToQueue(Rover("PlayerSurface2"), "PlayerSurface2");
        for (int i = 1; i <= 5; i++)
        {
            engine.AddCarToQueue(Rover("PlayerMobile1" + i), "PlayerMobile1" + i);
            Program.Run("wait 0.5");
        }
        Assert.Equal(5, built.Count);
        // Icons go 1 to 4 in queue order.
        Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { 11, 12, 13, 14 }.Select(i => engine.GetCarForPlayerID("PlayerMobile" + i).IconID));
        Assert.True(engine.GetCarForPlayerID("PlayerMobile12").IsMobile);
        Assert.False(engine.GetCarForPlayerID("PlayerSurface2").IsMobile);

        Program.Run("wait 2");
        Assert.Equal(5, built.Count);
        // Freeing PlayerMobile11's place builds the waiting rover, which takes the freed icon 1.
        engine.RemoveCarForPlayer("PlayerMobile11");
        Program.Run("wait 1");
        Assert.Equal(6, built.Count);
        Assert.Equal(1, engine.GetCarForPlayerID("PlayerMobile15").IconID);
    }

    // A rover is built away from the origin: on the projector its outline bands still sit on its body.
    [Fact]
    public void RebuiltRoverKeepsOutlineBandsOnItsBody()
    {
        Engine.Reset();
        // Projector mode builds the outline bands. Each of the three band meshes must have
        // vertices and sit at local (0, 0, 2000), offset from the body only in z.
        Program.Start(Mode.MuseumProjector);
        Program.Run("wait 2");
        GameEngine engine = Object.FindObjectOfType<GameEngine>();
        engine.AddCarToQueue(Rover("PlayerSurface2"), "PlayerSurface2");
        Program.Run("wait 0.5");
        Transform body = engine.GetCarForPlayerID("PlayerSurface2").transform;
        foreach (string band in new[] { "LineMesh2", "outerLineMesh1", "outerLineMesh2" })
        {
            Assert.NotEmpty(body.Find(band).GetComponent<MeshFilter>().mesh.vertices);
            Assert.Equal(new Vector3(0f, 0f, 2000f), body.Find(band).localPosition);
        }
    }

    /// <summary>
    /// Only entries 0 and 2 of the returned array are checked. Both mobile cases, one CPU-suffixed
    /// and in another mode, expect the same pair.
    /// </summary>
    [Theory]
    [InlineData("PlayerSurface3", Mode.SinglePlayer, "3cb84a", "9be0a2")]
    [InlineData("PlayerSurface7", Mode.MuseumProjector, "2c8ee8", "8fc3f7")]
    [InlineData("PlayerMobile1", Mode.SinglePlayer, "f0f0f0", "ffcc00")]
    [InlineData("PlayerMobile1CPU", Mode.MuseumProjector, "f0f0f0", "ffcc00")]
    public void PlayerColours(string playerID, Mode mode, string main, string last)
    {
        Engine.Reset();
        Program.Start(mode);
        Program.Run("wait 2");
        Color[] colours = Object.FindObjectOfType<GameEngine>().GetColorForPlayerID(playerID);
        Assert.Equal(Utils.HexToColor(main), colours[0]);
        Assert.Equal(Utils.HexToColor(last), colours[2]);
    }

    [Fact]
    public void SurfaceAndMobilePlayersRegisterBySender()
    {
        GameEngine engine = Terrain(null);
        // Registering sender 5 again returns the same ID rather than a new one.
        Assert.Equal("PlayerMobile1", engine.RegisterNewMobilePlayer(5));
        Assert.Equal("PlayerMobile1", engine.RegisterNewMobilePlayer(5));
        // Sender 0 gets a CPU-suffixed mobile ID numbered 2, after PlayerMobile1.
        Assert.Equal("PlayerMobile2CPU", engine.RegisterNewMobilePlayer(0));
        Assert.Equal("PlayerSurface3", engine.RegisterNewSurfacePlayer(7, "PlayerSurface3"));
        // Sender 8 throws ArgumentOutOfRangeException, while sender 7 keeps the ID it was given.
        Assert.Throws<System.ArgumentOutOfRangeException>(() => engine.RegisterNewSurfacePlayer(8, "PlayerSurface9"));

        engine.AddCarToQueue(Rover("PlayerSurface3"), "PlayerSurface3");
        Program.Run("wait 0.5");
        Assert.NotNull(engine.GetCarForPlayerID("PlayerSurface3"));
        // Removal by sender 7 finds the rover registered as PlayerSurface3 and removes it at once,
        // with no wait.
        engine.RemoveCarForSender(7);
        Assert.Null(engine.GetCarForPlayerID("PlayerSurface3"));
    }

    // A rover's wheels weigh by the wheel mass scale, its body by its own; data without a body is passed over and the next
    // rover still comes; a rover destroyed without the callback does not tell the engine it is gone.
    [Fact]
    public void FactoryWeighsWheelsSkipsBodilessDataAndCallsBackOnlyWhenAsked()
    {
        GameEngine engine = Terrain(null);
        ConfigVO config = CMSProxy.Instance.GetConfigVO();
        config.timeSpentStillTillDeath = 100f;
        config.timeToWaitBeforeCarDistanceIsChecked = 100f;
        // The DrawnObject key is renamed to Body in the first rover's JSON; PlayerSurface3, queued
        // after it, must still be built within 0.5 s.
        engine.AddCarToQueue(Rover("PlayerSurface2").Replace("\"DrawnObject\":", "\"Body\":"), "PlayerSurface2");
        engine.AddCarToQueue(Rover("PlayerSurface3"), "PlayerSurface3");
        Program.Run("wait 0.5");
        CarVO car = engine.GetCarForPlayerID("PlayerSurface3");
        // Both mass checks are to three decimals.
        Assert.Equal(car.carShapeData.Area * config.defaultMassScale, car.rigidbody2D.mass, 3);
        Assert.All(car.GetComponentsInChildren<Wheel>(), w => Assert.Equal(w.GetComponent<Shape>().Area * config.defaultMassScaleForWheels, w.rigidbody2D.mass, 3));

        List<string> removed = new List<string>();
        engine.EventCarRemoved += removed.Add;
        // With false the engine's EventCarRemoved stays silent, even after the CarVO is destroyed
        // 8 s later.
        car.transform.parent.GetComponent<CarController>().DestroyCar("PlayerSurface3", false);
        Program.Run("wait 8");
        Assert.True(car == null);
        Assert.Empty(removed);
    }
}
