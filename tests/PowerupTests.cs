/*
 * Tests the player rover's powerups. The shared Race helper opens the drawing screen and can clear
 * the saved record of powerup use. It then sends the PlayerSurface1 rover to the terrain and
 * raises the stillness and distance-check timers, so the death checks tested in RaceTests don't
 * remove the rover during long waits. Each test then drives the game with Program.Run tap, wait
 * and overlay commands, or sends effect messages straight to the buttons. It reads the results
 * back from the scene: wheel motor speeds, spark objects, wheel scale and colliders, popup and
 * icon alphas, and analytics events.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// J8 powerups: boost and hover on the player's rover, the cooldown lock, the help popup, the refusal popup.
public class PowerupTests
{
    /// <summary>
    /// Each GameObject.Find in these tests appends a child path such as Boost/Icon or
    /// HelpPopup/HelpPopupBG to this prefix.
    /// </summary>
    const string P = "ViewManager/TerrainView/Powerups/";

    /// <summary>
    /// The config timers are set after Terrain returns, on the config object the race is already
    /// using; with firstUse false, storage keeps whatever the previous race wrote.
    /// </summary>
    static GameEngine Race(bool cpus, bool firstUse = true)
    {
        DrawingView drawing = RaceTests.Drawing();
        if (firstUse)
        {
            // Done before Terrain builds the race, so the powerup UI opens with no stored use and
            // shows its help popup.
            Storage.Instance.DeleteKey("KeyUsedPowerups");
            Storage.Instance.Save();
        }
        GameEngine engine = RaceTests.Terrain(RaceTests.Rover("PlayerSurface1"), cpus, drawing);
        CMSProxy.Instance.GetConfigVO().timeSpentStillTillDeath = 100f;
        CMSProxy.Instance.GetConfigVO().timeToWaitBeforeCarDistanceIsChecked = 100f;
        return engine;
    }

    static float Alpha(string path)
    {
        // Tests read an alpha above 0.9 as shown and exactly 0 as hidden.
        return GameObject.Find(P + path).GetComponent<tk2dSlicedSprite>().color.a;
    }

    [Fact]
    public void BoostAndHoverDriveThePlayersRoverAndHelpGoesForGood()
    {
        GameEngine engine = Race(true);
        Transform chassis = engine.GetCarForPlayerID("PlayerSurface1").transform;
        Wheel[] wheels = chassis.GetComponentsInChildren<Wheel>();
        Assert.True(Alpha("HelpPopup/HelpPopupBG") > 0.9f);

        // A boost sets every wheel's hinge motor to 1200, twice the 600 it drops back to, and
        // halves the icon's alpha while the button is locked.
        Program.Run("tap Boost");
        Assert.All(wheels, w => Assert.Equal(1200f, w.GetComponent<HingeJoint2D>().motor.motorSpeed));
        Assert.NotNull(chassis.Find("BoostSparks(Clone)"));
        Assert.Equal(0.5f, GameObject.Find(P + "Boost/Icon").GetComponent<tk2dSprite>().color.a);
        // At 2.1 s the boost is over: speed is back to 600, the sparks are gone, and the help
        // popup has faded for good after the first use.
        Program.Run("wait 2.1");
        Assert.All(wheels, w => Assert.Equal(600f, w.GetComponent<HingeJoint2D>().motor.motorSpeed));
        Assert.Null(chassis.Find("BoostSparks(Clone)"));
        Assert.Equal(0f, Alpha("HelpPopup/HelpPopupBG"));
        // At 5.1 s after the tap the icon is at full alpha again; the theory below uses 5 s as the
        // boost lock.
        Program.Run("wait 3");
        Assert.Equal(1f, GameObject.Find(P + "Boost/Icon").GetComponent<tk2dSprite>().color.a);

        // Two more seconds let the CPU rover PlayerMobile1 join, so the hover can be shown to mark
        // only the player's rover.
        Program.Run("wait 2");
        Assert.NotNull(engine.GetCarForPlayerID("PlayerMobile1"));
        // The player's rover is put one unit above the first rigidbody on the track, and after the
        // hover the test expects that rock to be moving.
        Rigidbody2D rock = GameObject.Find("ViewManager/TerrainView/Track").GetComponentsInChildren<Rigidbody2D>().First();
        chassis.position = rock.transform.position + Vector3.up;
        Program.Run("tap Hover");
        Program.Run("wait 0.5");
        Assert.NotNull(chassis.Find("HoverSparks(Clone)"));
        Assert.Null(engine.GetCarForPlayerID("PlayerMobile1").transform.Find("HoverSparks(Clone)"));
        // While hovering, each wheel is scaled to zero and its collider is off.
        Assert.All(wheels, w => Assert.Equal(Vector3.zero, w.transform.localScale));
        Assert.All(wheels, w => Assert.False(w.collider2D.enabled));
        Assert.NotEqual(Vector2.zero, rock.velocity);
        // At 3.5 s after the hover tap the sparks are gone and every wheel is back to unit scale.
        Program.Run("wait 3");
        Assert.Null(chassis.Find("HoverSparks(Clone)"));
        Assert.All(wheels, w => Assert.Equal(Vector3.one, w.transform.localScale));

        // A new race without clearing storage: the use recorded in this race keeps the help popup
        // hidden, and the stored count is exactly 1.
        Application.Quit();
        Race(false, false);
        Assert.Equal(0f, Alpha("HelpPopup/HelpPopupBG"));
        Assert.Equal(1, Storage.Instance.GetInt("KeyUsedPowerups"));
    }

    // The fade overlay's end stops only its own fade: a refusal popup under it still fades in.
    [Fact]
    public void RefusalPopupFadesInWhileTheFadeOverlayEnds()
    {
        Race(false);
        GameObject boost = GameObject.Find(P + "Boost");
        // The message bypasses the button tap, so this first use is accepted and starts the lock.
        boost.SendMessage("RunBoostEffect");
        Program.Run("overlay FadeOutOverlay");
        Program.Run("wait 0.5");
        // Sent while the boost is still locked, half a second after the overlay starts, so this
        // send is refused.
        boost.SendMessage("RunBoostEffect");
        Program.Run("wait 0.5");
        Assert.True(Alpha("ErrorPopup/ErrorPopupBG") > 0.9f);
    }

    [Theory]
    [InlineData("Boost", "RunBoostEffect", 5f)]
    [InlineData("Hover", "RunHoverEffect", 8f)]
    public void LockedPowerupIsRefusedWithErrorPopupUntilRingFills(string button, string message, float locked)
    {
        Race(false);
        GameObject powerup = GameObject.Find(P + button);
        // Counts accepted uses by event name, for example UsedPowerupBoostWeb for the Boost case.
        int Used() => Analytics.gua.Events.Count(e => e.Action == "UsedPowerup" + button + "Web");

        powerup.SendMessage(message);
        Program.Run("wait 1");
        Assert.Equal(1, Used());
        Assert.Equal(0f, Alpha("ErrorPopup/ErrorPopupBG"));
        // A tap while locked, then the message again: the count stays at 1 and the error popup
        // comes up with its text.
        Program.Run("tap " + button);
        powerup.SendMessage(message);
        Program.Run("wait 0.5");
        Assert.Equal(1, Used());
        Assert.True(Alpha("ErrorPopup/ErrorPopupBG") > 0.9f);
        Assert.Equal("Not ready yet. Wait for the ring to fill.", GameObject.Find(P + "ErrorPopup/ErrorPopupBG/HelpText").GetComponent<tk2dTextMesh>().text);
        // The error popup has hidden itself again 2 s after the refusal.
        Program.Run("wait 2");
        Assert.Equal(0f, Alpha("ErrorPopup/ErrorPopupBG"));

        // Elapsed so far is 1 + 0.5 + 2 = 3.5 s. Boost waits (int)(5 - 3) = 2 s more, reaching 5.5
        // s; hover waits (int)(8 - 3) = 5 s, reaching 8.5 s. Both are past their lock, so the next
        // send counts as a second use.
        Program.Run("wait " + (int)(locked - 3f));
        powerup.SendMessage(message);
        Assert.Equal(2, Used());
    }

    // With cooldowns shorter than the effects, a second boost or hover runs its full time; a boost's reset does not reach a
    // rover that has died meanwhile.
    [Fact]
    public void SecondBoostAndHoverRunTheirFullTimeAndDeadRoverStaysStill()
    {
        GameEngine engine = Race(false);
        // One-second locks let a second tap land while the first effect is still running.
        CMSProxy.Instance.GetConfigVO().singlePlayerBoostButtonDisabledDuration = 1f;
        CMSProxy.Instance.GetConfigVO().singlePlayerHoverButtonDisabledDuration = 1f;
        Transform chassis = engine.GetCarForPlayerID("PlayerSurface1").transform;
        Wheel[] wheels = chassis.GetComponentsInChildren<Wheel>();

        Program.Run("tap Boost");
        Program.Run("wait 1.5");
        // The second boost comes at 1.5 s, inside the first.
        Program.Run("tap Boost");
        Program.Run("wait 1");
        Assert.All(wheels, w => Assert.Equal(1200f, w.GetComponent<HingeJoint2D>().motor.motorSpeed));
        // At 2.5 s after the first tap the speed was still 1200, so the second boost restarted the
        // full duration; 2.1 s after it, the speed is 600.
        Program.Run("wait 1.1");
        Assert.All(wheels, w => Assert.Equal(600f, w.GetComponent<HingeJoint2D>().motor.motorSpeed));

        Program.Run("tap Hover");
        Program.Run("wait 2");
        // At 3.5 s after the first hover, when a single hover had ended in the test above, the
        // sparks and zero-scale wheels remain; 3.5 s after the second tap they are gone.
        Program.Run("tap Hover");
        Program.Run("wait 1.5");
        Assert.NotNull(chassis.Find("HoverSparks(Clone)"));
        Assert.All(wheels, w => Assert.Equal(Vector3.zero, w.transform.localScale));
        Program.Run("wait 2");
        Assert.Null(chassis.Find("HoverSparks(Clone)"));

        // The rover is lifted to y 2, boosted, then removed at once.
        chassis.position = new Vector3(chassis.position.x, 2f, 0f);
        Program.Run("tap Boost");
        engine.RemoveCarForPlayer("PlayerSurface1");
        Program.Run("wait 2.5");
        // After the boost's length the motors read 0, not 600: the boost's reset did not restore
        // speed on the removed rover.
        Assert.All(wheels, w => Assert.Equal(0f, w.GetComponent<HingeJoint2D>().motor.motorSpeed));
    }
}
