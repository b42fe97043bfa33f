using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// J4 wheels: the dispenser, connecting to the body, scaling, return and delete, the cap, the stack after wheels go elsewhere.
public class WheelTests
{
    const string D = "ViewManager/DrawingView/";

    // The drawing screen with a body drawn round the engine (a circle of 2.5 units).
    static DrawingModel DrawnBody()
    {
        DrawingModel model = DrawingTests.OpenDrawing();
        DrawingTests.Stroke(960f, 540f, 250f);
        Program.Run("wait 1.5");
        return model;
    }

    static string Count()
    {
        return GameObject.Find(D + "UI/AddWheelButton/WheelCount").GetComponent<tk2dTextMesh>().text;
    }

    static bool SendShown()
    {
        return GameObject.Find(D + "UI/SendDataButton").transform.position.y > -1000f;
    }

    [Fact]
    public void TappedWheelIsDraggedOntoBodyAndScaledWithinLimits()
    {
        DrawingModel model = DrawnBody();
        Assert.Equal("4 wheels", Count());
        Assert.False(SendShown());

        Program.Run("tap AddWheelButton");
        Program.Run("wait 1");
        DragWheel wheel = model.CreatedWheels.Keys.Single();
        Assert.Equal("3 wheels", Count());
        Vector3 at = Camera.main.WorldToScreenPoint(wheel.transform.position);
        Program.Run("drag 0 " + at.x + " " + at.y + " 960 400 10");
        Program.Run("wait 1");
        Assert.True(model.CreatedWheels[wheel]);
        Assert.True(SendShown());

        // The scale icon: a finger 1.5 units from the centre pulled 3 units out stops at the upper limit.
        Program.Run("drag 0 1110 400 1410 400 5");
        Assert.Equal(2.5f, wheel.Display.Radius, 3);
        Assert.Equal(2.5f, wheel.GetComponent<Shape>().Radius, 3);
        // Two fingers pinched together stop at the lower limit.
        foreach (string line in new[] { "press 0 720 400", "press 1 1200 400", "move 0 840 400", "move 1 1080 400",
            "move 0 950 400", "move 1 970 400", "release 0", "release 1", "wait 1" })
        {
            Program.Run(line);
        }
        Assert.Equal(0.5f, wheel.Display.Radius, 3);
        Assert.Equal(0.5f, wheel.GetComponent<PolygonCollider2D>().points.Max(p => p.magnitude), 3);
        Assert.Equal("Drag a wheel away to delete it.", DrawingTests.ToolTip());
    }

    // Dropped on the body it connects (Send step); on the area off the body it stays out and the Send step closes;
    // outside the area it flies back into the stack.
    [Theory]
    [InlineData(1000f, 330f, true, true)]
    [InlineData(400f, 800f, false, true)]
    [InlineData(1750f, 100f, false, false)]
    public void DroppedWheelConnectsStaysOrReturns(float x, float y, bool connected, bool placed)
    {
        DrawingModel model = DrawnBody();
        Program.Run("drag 0 1770 540 1000 330 10");
        Program.Run("wait 1");
        Assert.True(SendShown());

        Program.Run("drag 0 1000 330 " + x + " " + y + " 10");
        Program.Run("wait 3");
        Assert.Equal(placed ? 1 : 0, model.CreatedWheels.Count);
        Assert.Equal(connected, model.CreatedWheels.Values.Any(v => v));
        Assert.Equal(connected, SendShown());
        Assert.Equal(placed ? "3 wheels" : "4 wheels", Count());
        Assert.Equal(placed ? 3 : 4, GameObject.Find(D + "UI/AddWheelButton").GetComponentsInChildren<DragWheel>().Length);
    }

    [Fact]
    public void CapStopsFurtherWheelsUntilOneIsRemoved()
    {
        DrawingModel model = DrawnBody();
        foreach (string to in new[] { "1000 330", "800 350", "1100 700", "850 650" })
        {
            Program.Run("drag 0 1770 540 " + to + " 10");
        }
        Program.Run("wait 1");
        Assert.Equal("0 wheels", Count());
        Assert.True(GameObject.Find(D + "UI/AddWheelButton/_inactive"));
        Program.Run("drag 0 1770 540 700 540 10");
        Assert.Equal(4, model.CreatedWheels.Count);

        Program.Run("drag 0 1000 330 1750 100 10");
        Program.Run("wait 3");
        Assert.Equal("1 wheel", Count());
        Assert.True(GameObject.Find(D + "UI/AddWheelButton/_up"));
        Assert.False(GameObject.Find(D + "UI/AddWheelButton/_inactive"));
        Program.Run("drag 0 1770 540 700 540 10");
        Assert.Equal(4, model.CreatedWheels.Count);
    }

    // The model says the limit is hit only with no wheel left and that wheels are available only with some left;
    // the button, set inactive and then active again, shows its up state.
    [Fact]
    public void LimitEventsFollowRemainingWheelsAndButtonComesBackUp()
    {
        DrawingModel model = DrawnBody();
        List<int> hit = new List<int>(), available = new List<int>();
        model.EventWheelLimitHit += () => hit.Add(model.GetRemainingWheelCount());
        model.EventWheelsAvailable += () => available.Add(model.GetRemainingWheelCount());
        foreach (string to in new[] { "1000 330", "800 350", "1100 700", "850 650" })
        {
            Program.Run("drag 0 1770 540 " + to + " 10");
        }
        Program.Run("wait 1");
        Assert.NotEmpty(hit);
        Assert.All(hit, n => Assert.Equal(0, n));
        Assert.NotEmpty(available);
        Assert.All(available, n => Assert.True(n > 0));

        DragOutButton button = GameObject.Find(D + "UI/AddWheelButton").GetComponent<DragOutButton>();
        button.ToggleButtonInactive(false);
        button.ToggleButtonInactive(true);
        Assert.True(GameObject.Find(D + "UI/AddWheelButton/_up"));
        Assert.False(GameObject.Find(D + "UI/AddWheelButton/_inactive"));
    }

    // A wheel destroyed at launch, then the screen left and opened again: the stack is refilled and still takes wheels back.
    [Fact]
    public void StackStaysRightAfterWheelsRemovedElsewhere()
    {
        DrawingModel model = DrawnBody();
        Program.Run("drag 0 1770 540 400 800 10");
        Program.Run("wait 1");
        model.CreatedWheels.Keys.Single().RemoveIfNotConnected();
        Program.Run("tap BackButton");
        Program.Run("wait 2");
        Program.Run("tap PlayButton");
        Program.Run("wait 3");
        Program.Run("tap ClearAllButton");
        Program.Run("wait 1");
        DrawingTests.Stroke(960f, 540f, 250f);
        Program.Run("wait 1.5");
        Assert.Equal(4, GameObject.Find(D + "UI/AddWheelButton").GetComponentsInChildren<DragWheel>().Length);

        Program.Run("drag 0 1770 540 1000 330 10");
        Program.Run("wait 1");
        Assert.True(model.CreatedWheels.Single().Value);
        Program.Run("drag 0 1000 330 1750 100 10");
        Program.Run("wait 3");
        Assert.Empty(model.CreatedWheels);
        Assert.Equal("4 wheels", Count());
    }

    // Rim on the odd vertices, centre or inner loop on the even ones; a full circle leaves out the repeated rim point.
    [Theory]
    [InlineData(false, 0f, 100f, 24, 0f)]
    [InlineData(true, 0.25f, 25f, 7, 0.75f)]
    public void CircleBuilderPutsRimOnOddVertices(bool ring, float width, float percent, int points, float inner)
    {
        Engine.Reset();
        new GameObject("CMSProxy").AddComponent<CMSProxy>();
        Shape shape = new GameObject("CircleBuilder").AddComponent<CircleBuilder>().BuildCircle2D(1f, ring, width, percent);

        Assert.Equal("Circle", shape.BuiltGameObject.name);
        Vector3[] v = shape.GetComponent<MeshFilter>().mesh.vertices;
        Assert.All(v.Where((p, i) => i % 2 == 1), p => Assert.Equal(1f, p.magnitude, 4));
        Assert.All(v.Where((p, i) => i % 2 == 0), p => Assert.Equal(inner, p.magnitude, 4));
        Assert.Equal(points, shape.Points.Length);
        Assert.Equal(1f, shape.Radius);
        Assert.Equal((1f - inner * inner) * Mathf.PI * percent / 100f, shape.Area, 4);
    }
}
