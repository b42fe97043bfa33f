using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// J9: the best distance kept in Storage (reset each day) and on the leaderboard stand-in (create, update, load).
public class HighScoreTests : IDisposable
{
    // As in a new process: a quit in an earlier test leaves HighScoreModel's static quit flag set (no more saves).
    public HighScoreTests()
    {
        typeof(HighScoreModel).GetField("_isQuitting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }

    // Leaves no saved best behind for the tests that follow.
    public void Dispose()
    {
        PlayerPrefs.DeleteAll();
    }

    // Steps game time while the leaderboard answers in real time.
    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 400 && !done(); i++)
        {
            Engine.Step();
            Thread.Sleep(10);
        }
    }

    static Dictionary<string, object> ServerBest()
    {
        WWW www = new WWW("http://leaderboard.example/load?type=single");
        Until(() => www.isDone);
        var players = (List<object>)((Dictionary<string, object>)MiniJSON.Json.Deserialize(www.text))["players"];
        return (Dictionary<string, object>)players[0];
    }

    [Fact]
    public void RoverThatGoesFurtherThanTheBestBecomesTheBestOnTheServerAndAfterARestart()
    {
        PlayerPrefs.DeleteAll();
        GameEngine engine = RaceTests.Terrain(RaceTests.Rover("PlayerSurface1"));
        CMSProxy.Instance.GetConfigVO().timeSpentStillTillDeath = 100f;
        CMSProxy.Instance.GetConfigVO().timeToWaitBeforeCarDistanceIsChecked = 100f;
        HighScoreModel model = HighScoreModel.Instance;
        CarVO car = engine.GetCarForPlayerID("PlayerSurface1");
        int events = 0;
        model.EventNewHighscore += h => events++;
        Until(() => car.HighScoreID != null);
        // Further than both the local best and the server's (which a pull may bring in at any time).
        int best = Math.Max(model.GetHighscore(), Convert.ToInt32(ServerBest()["score"])) + 3;

        car.transform.position += new Vector3(best * 10f, 0f, 0f);
        Program.Run("wait 0.1");
        Assert.True(events > 0);
        Assert.Equal(best, model.GetHighscore());
        Assert.Equal(best, Storage.Instance.GetInt("Highscore"));
        Assert.Equal(best.ToString("0000") + "m", GameObject.Find("TerrainView/Highscore/Score").GetComponent<tk2dTextMesh>().text);

        // Within five seconds the best is saved and the rover's entry on the server updated.
        Program.Run("wait 5");
        Until(() => Convert.ToInt32(ServerBest()["score"]) == best);
        Assert.Equal(car.json, ServerBest()["data"]);

        // After a restart the best is read back from Storage; with Storage cleared, loaded from the server.
        Engine.Reset();
        Program.Start(Mode.SinglePlayer);
        Program.Run("wait 2");
        Assert.Equal(best, Storage.Instance.GetInt("Highscore"));
        PlayerPrefs.DeleteAll();
        Engine.Reset();
        Program.Start(Mode.SinglePlayer);
        Until(() => HighScoreModel.Instance != null && HighScoreModel.Instance.GetHighscore() == best);
        Assert.Equal(car.json, HighScoreModel.Instance.GetHighscoreCarData());
    }

    // Storage and HighScoreModel alone, started from what the last session saved.
    static HighScoreModel StartModel(string saved)
    {
        Engine.Reset();
        PlatformProxy.SetMode(Mode.SinglePlayer);
        PlayerPrefs.SetString("PreloadedSaveKey", saved);
        GameObject go = new GameObject("HighScoreModel");
        go.AddComponent<Storage>();
        HighScoreModel model = go.AddComponent<HighScoreModel>();
        Engine.Step();
        return model;
    }

    [Theory]
    [InlineData(0, 500)]
    [InlineData(1, 0)]
    public void SavedBestIsKeptOnlyOnTheDayItWasSet(int daysAgo, int best)
    {
        StartModel("{\"Highscore\":\"500\",\"DateKey\":\"" + DateTime.Today.AddDays(-daysAgo).DayOfYear + "\"}");

        Assert.Equal(best, Storage.Instance.GetInt("Highscore"));
        Assert.Equal(DateTime.Today.DayOfYear, Storage.Instance.GetInt("DateKey"));
    }

    [Fact]
    public void UpdateOfAnIdTheServerDoesNotKnowResetsTheBestAndCreatesTheEntryAgain()
    {
        HighScoreModel model = StartModel("");
        CarVO car = new GameObject("Chasis").AddComponent<CarVO>();
        car.playerID = "PlayerSurface1";
        car.json = "{\"PlayerID\":[\"PlayerSurface1\"]}";
        car.HighScoreID = "999999";
        car.distance = 100000f;
        Assert.True(model.SetDistanceTravelled(car, false));
        Assert.Equal(100000, model.GetHighscore());

        // The rover dies (GameEngine sends its final score): the server answers error 5, unknown id.
        model.SetDistanceTravelled(car, true);
        Until(() => car.HighScoreID != "999999");

        Assert.NotEqual(100000, model.GetHighscore());
        Assert.Matches("^[0-9]+$", car.HighScoreID);
    }

    [Fact]
    public void SavedBestWhoseIdTheServerDoesNotKnowIsResetAfterARestartWithoutAnError()
    {
        // The car raced last session is gone; its json, id and best were saved.
        HighScoreModel model = StartModel("{\"Highscore\":\"100000\",\"HighscoreCarData\":\"{\\\"PlayerID\\\":[\\\"PlayerSurface1\\\"]}\","
            + "\"HighscoreID\":\"999999\",\"HighscoreIsLocal\":\"1\",\"DateKey\":\"" + DateTime.Today.DayOfYear + "\"}");
        var exceptions = new List<string>();
        Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); });
        Until(() => model.GetHighscore() != 100000);
        Program.Run("wait 0.1");
        Application.RegisterLogCallback(null);

        Assert.Empty(exceptions);
    }
}
