/*
 * Drives the game with Program.Run commands (press, move, release, drag, tap, wait) and then
 * checks scene objects found by path under the drawing view. Most tests begin with OpenDrawing,
 * which resets the engine, starts the program, clears the finger-prompt flag and taps Play, so the
 * drawing screen opens with its tutorial. Stroke and ToolTip are shared helpers, and MuseumTests
 * also calls Stroke. The mesh tests call Utils and MeshBuilder directly and check triangle winding
 * with cross products. The queue test steps the engine by hand so that deferred builds run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// J2 draw the body, J3 move the engine, J5 clear all (and open the screen again); PostShapeFilter's rules and MeshBuilder's outline handling.
public class DrawingTests
{
    /// <summary>
    /// Scene path of the drawing view; every lookup under it appends the child's path to this
    /// prefix.
    /// </summary>
    const string D = "ViewManager/DrawingView/";

    // The player on the drawing screen, with the tutorial finger not yet seen.
    internal static DrawingModel OpenDrawing()
    {
        Engine.Reset();
        Program.Start(null);
        Program.Run("wait 2");
        // With the key gone, the prompt counts as unseen. ScreenOpensOnceFingerPromptWasSeen sets
        // the key to 1 instead.
        Storage.Instance.DeleteKey("KeyShowFingerPrompt");
        Program.Run("tap PlayButton");
        Program.Run("wait 3");
        return UnityEngine.Object.FindObjectOfType<DrawingModel>();
    }

    // A finger stroke round a circle, in screen pixels.
    internal static void Stroke(float cx, float cy, float r)
    {
        // The press starts at angle 0, at (cx + r, cy). The 40 moves step by 9 degrees, and the
        // last one returns to the start, which closes the outline. For example, with cx 960, cy
        // 540 and r 250, the first move goes to about (1206.9, 579.1).
        Program.Run("press 0 " + (cx + r) + " " + cy);
        for (int i = 1; i <= 40; i++)
        {
            float a = Mathf.PI * 2f * i / 40f;
            Program.Run("move 0 " + (cx + r * Mathf.Cos(a)) + " " + (cy + r * Mathf.Sin(a)));
        }
        Program.Run("release 0");
    }

    /// <summary>
    /// Reads the tooltip's text, so tests can tell which prompt is showing.
    /// </summary>
    internal static string ToolTip()
    {
        return GameObject.Find(D + "UI/ToolTip/ToolTipText").GetComponent<tk2dTextMesh>().text;
    }

    [Fact]
    public void StrokeMissingEngineIsRefusedThenStrokeAroundItBecomesBody()
    {
        OpenDrawing();
        tk2dSprite engine = GameObject.Find(D + "Engine").GetComponent<tk2dSprite>();
        Color playerColour = engine.color;

        Stroke(1300f, 700f, 100f);
        // Looks for any AudioSource playing a clip named "error". It runs straight after the
        // stroke, while the clip is still playing.
        Assert.Contains(UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>(), a => a.isPlaying && a.clip.name == "error");
        Program.Run("wait 0.1");
        Assert.NotEqual(playerColour, engine.color);
        Assert.Null(GameObject.Find("DrawnObject"));
        Program.Run("wait 1");
        Assert.StartsWith("^1Your drawing", ToolTip());
        // GameObject.Find returns null for an absent or inactive object, and null converts to
        // false.
        Assert.False(GameObject.Find(D + "UI/AddWheelButton"));
        // A second refusal while the first one's prompt shows: the drawing prompt still comes back.
        Stroke(1300f, 700f, 100f);
        Program.Run("wait 4.5");
        Assert.Equal("Draw a body around the engine.", ToolTip());

        // Radius 250 round the screen centre encloses the engine, so this stroke becomes the body.
        Stroke(960f, 540f, 250f);
        Program.Run("wait 2");
        GameObject body = GameObject.Find(D + "CarHolderObject/DrawnObject");
        Assert.True(body.GetComponent<Shape>().Points.Length > 10);
        // The collider must take exactly the shape's outline points.
        Assert.Equal(body.GetComponent<Shape>().Points, body.GetComponent<PolygonCollider2D>().points);
        Assert.NotNull(body.GetComponent<VehicleOutline>());
        Assert.False(engine.gameObject.activeSelf);
        Assert.True(GameObject.Find(D + "UI/AddWheelButton"));
        Assert.Equal("Drag wheels onto your rover.", ToolTip());
    }

    [Fact]
    public void EngineDragStaysInsideDrawingAreaAndReportsOnce()
    {
        DrawingModel model = OpenDrawing();
        int moved = 0;
        model.EventEngineMoved += () => moved++;
        Transform engine = GameObject.Find(D + "Engine").transform;

        Program.Run("drag 0 960 540 1900 1060 20");
        // The area is 13.44 x 7.56 units; the 2 x 1 engine stops half its size from the edge.
        Assert.Equal(5.72f, engine.position.x, 2);
        Assert.Equal(3.28f, engine.position.y, 2);
        Program.Run("drag 0 1532 868 900 300 20");
        Assert.Equal(-0.6f, engine.position.x, 2);
        Assert.Equal(-2.4f, engine.position.y, 2);
        // Two drags give one report, so the event is raised once and not once per drag or per
        // frame.
        Assert.Equal(1, moved);

        // Circling near where the second drag ended must still give a body, so the check that the
        // body covers the engine follows the moved engine.
        Stroke(900f, 300f, 180f);
        Assert.NotNull(GameObject.Find(D + "CarHolderObject/DrawnObject"));
    }

    [Fact]
    public void ClearAllUndoesBodyAndWheelsAndReturnsToDrawing()
    {
        DrawingModel model = OpenDrawing();
        Stroke(960f, 540f, 250f);
        Program.Run("wait 1");
        // Dragging from the right edge onto the body adds one wheel, which CreatedWheels records.
        Program.Run("drag 0 1770 540 1000 330 10");
        Program.Run("wait 1");
        Assert.Single(model.CreatedWheels);

        Program.Run("tap ClearAllButton");
        Program.Run("wait 3");
        Assert.Null(GameObject.Find("DrawnObject"));
        Assert.Empty(model.CreatedWheels);
        Assert.True(GameObject.Find(D + "Engine"));
        Assert.True(GameObject.Find(D + "TutorialFingerDisplay/Finger"));
        Assert.False(GameObject.Find(D + "UI/AddWheelButton"));
        Assert.Equal("Draw a body around the engine.", ToolTip());

        Stroke(960f, 540f, 250f);
        Program.Run("wait 1");
        // The wheel count is read after a fresh body is drawn, once the cleared wheel is gone.
        Assert.Equal("4 wheels", GameObject.Find(D + "UI/AddWheelButton/WheelCount").GetComponent<tk2dTextMesh>().text);

        // The finger has moved under the view for the wheel hint: the screen still opens again.
        Program.Run("tap BackButton");
        Program.Run("wait 2");
        Program.Run("tap PlayButton");
        Program.Run("wait 3");
        Assert.Equal("Draw a body around the engine.", ToolTip());
    }

    // A line mesh over five points: every triangle of the strip faces the camera (the merged end pairs give flat ones),
    // so none is culled.
    [Fact]
    public void LineMeshTrianglesAllFaceCamera()
    {
        Engine.Reset();
        Mesh mesh = new Mesh();
        List<Vector3> points = new List<Vector3> { new Vector3(0, 0, -2000), new Vector3(1, 0, -2000), new Vector3(2, 0.5f, -2000), new Vector3(3, 0, -2000), new Vector3(4, 0, -2000) };
        Utils.BuildLineMesh(points, Color.white, mesh, 0f, 0.25f, false, false);
        Vector3[] v = mesh.vertices;
        int[] t = mesh.triangles;
        // Five points give four segments of two triangles each: eight triangles, or 24 indices.
        Assert.Equal(24, t.Length);
        for (int i = 0; i < t.Length; i += 3)
        {
            // A zero z is allowed for the flat end triangles. A positive z would be
            // counter-clockwise as seen from a camera looking along +z, and Unity's default
            // culling drops those triangles.
            Assert.True(Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).z <= 0);
        }
    }

    // Hidden, the top bar's solid part leaves the 16:9 screen.
    [Fact]
    public void HiddenTopBarLeavesWideScreen()
    {
        OpenDrawing();
        GameObject.Find("ViewManager/DrawingView").GetComponent<DrawingBackground>().HideTopBar(false);
        // The short wait comes before the strip's position is read.
        Program.Run("wait 0.1");
        Transform strip = GameObject.Find(D + "topStrip").transform;
        // The top-right pixel of a 1920 x 1080 screen gives the world y of the screen's top edge.
        float top = Camera.main.ScreenToWorldPoint(new Vector3(1920f, 1080f, 0f)).y;
        // Only the first eight vertices are checked. A vertex's world y is taken as the strip's y
        // plus the local y, and 0.001 absorbs float error.
        Assert.All(strip.GetComponent<MeshFilter>().mesh.vertices.Take(8), p => Assert.True(strip.position.y + p.y >= top - 0.001f));
    }

    [Fact]
    public void ScreenOpensOnceFingerPromptWasSeen()
    {
        Engine.Reset();
        Program.Start(null);
        Program.Run("wait 2");
        Storage.Instance.SetInt("KeyShowFingerPrompt", 1);
        Program.Run("tap PlayButton");
        Program.Run("wait 3");
        // The key is removed before the asserts, so a failing assert cannot leave it set for later
        // tests.
        Storage.Instance.DeleteKey("KeyShowFingerPrompt");
        Assert.Null(GameObject.Find(D + "Engine/TutorialFingerDisplay"));
        Assert.False(UnityEngine.Object.FindObjectOfType<DrawingView>().IsShowing);
    }

    // The engine's collider is 1.6 x 0.8 at the centre; the drawing area is 13.44 x 7.56 units.
    [Theory]
    [InlineData(-2f, -1f, 2f, 1f, true)]
    [InlineData(0f, -1f, 2f, 1f, false)]
    [InlineData(-2f, -0.3f, 2f, 1f, false)]
    [InlineData(-7f, -1f, 2f, 1f, false)]
    public void PostShapeFilterAcceptsOnlyBodiesCoveringEngineInsideArea(float x0, float y0, float x1, float y1, bool accepted)
    {
        // The engine collider spans ±0.8 by ±0.4 and the area spans ±6.72. (-2,-1) to (2,1) covers
        // the collider. Starting at x 0 misses its left half, and y -0.3 misses its bottom strip.
        // x -7 lies outside the area.
        DrawingModel model = OpenDrawing();
        PostShapeFilter filter = UnityEngine.Object.FindObjectOfType<PostShapeFilter>();
        // Gives the filter the model's drawing bounds, so the area rule uses them.
        filter.ClampedLineBounds = model.DrawingBounds;
        Shape shape = null;
        List<Vector2> got = null;
        // Without the queueing arguments, the callback runs before BuildMesh2D returns, so shape
        // is already set on the next line.
        MeshBuilder.Instance.BuildMesh2D(new List<Vector2> { new Vector2(x0, y0), new Vector2(x1, y0), new Vector2(x1, y1), new Vector2(x0, y1) }, s => shape = s, Color.white);

        Action filtering = () => filter.Filter(shape, Color.white, p => got = p, GameObject.Find(D + "Engine").transform);
        if (accepted)
        {
            filtering();
            Assert.Equal(shape.Points, got);
        }
        else
        {
            // A refused body shows up as an InvalidOperationException from Filter, not as a
            // callback.
            Assert.Throws<InvalidOperationException>(filtering);
        }
    }

    // Either winding, with or without the closing point: four corners, clockwise triangles facing the camera, true area.
    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void MeshBuilderTriangulatesOutline(bool clockwise, bool closed)
    {
        Engine.Reset();
        MeshBuilder builder = new GameObject("MeshBuilder").AddComponent<MeshBuilder>();
        List<Vector2> points = new List<Vector2> { new Vector2(-2, -1), new Vector2(2, -1), new Vector2(2, 1), new Vector2(-2, 1) };
        if (clockwise)
        {
            points.Reverse();
        }
        if (closed)
        {
            // Repeats the first corner as a closing point. The builder must drop it, leaving four
            // points.
            points.Add(points[0]);
        }
        Shape shape = null;
        builder.BuildMesh2D(points, s => shape = s, Color.red);

        Assert.Equal("DrawnObject", shape.BuiltGameObject.name);
        Assert.Equal(4, shape.Points.Length);
        // The area is 4 x 2 = 8. BoundingBox holds the width and height, not the corners.
        Assert.Equal(8f, shape.Area, 3);
        Assert.Equal(new Vector2(4, 2), shape.BoundingBox);
        Mesh mesh = shape.GetComponent<MeshFilter>().mesh;
        Vector3[] v = mesh.vertices;
        int[] t = mesh.triangles;
        Assert.Equal(6, t.Length);
        for (int i = 0; i < t.Length; i += 3)
        {
            // Strictly below zero here: a plain quad needs no flat triangles, unlike the line
            // mesh.
            Assert.True(Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).z < 0);
        }
        Assert.All(mesh.normals, n => Assert.Equal(new Vector3(0, 0, -1), n));
        Assert.All(mesh.colors, c => Assert.Equal(Color.red, c));
    }

    [Fact]
    public void MeshBuilderQueuesThreadedBuildsInOrderAndClearsFailedBuild()
    {
        Engine.Reset();
        MeshBuilder builder = new GameObject("MeshBuilder").AddComponent<MeshBuilder>();
        List<Vector2> square = new List<Vector2> { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
        List<string> order = new List<string>();

        builder.BuildMesh2D(square, s => order.Add("first"), Color.white, false, true);
        builder.BuildMesh2D(square, s => order.Add("second"), Color.white, false, true);
        builder.BuildMesh2D(square, s => order.Add("now"), Color.white);
        Assert.Equal(new[] { "now" }, order);
        Engine.Step();
        // One step runs both queued callbacks, in the order they were queued.
        Assert.Equal(new[] { "now", "first", "second" }, order);

        Assert.Throws<InvalidOperationException>(() => builder.BuildMesh2D(square, s => throw new InvalidOperationException(), Color.white));
        // The failed build's Shape is still there, next to the three earlier ones.
        Assert.Equal(4, UnityEngine.Object.FindObjectsOfType(typeof(Shape)).Length);
        builder.ResetIfFailure();
        Engine.Step();
        // The failed shape is gone only after ResetIfFailure and a further step.
        Assert.Equal(3, UnityEngine.Object.FindObjectsOfType(typeof(Shape)).Length);
    }
}
