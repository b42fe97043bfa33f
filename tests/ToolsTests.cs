/*
 * Tests the level, scene, glow, mesh-merge, trigger, overlay, pivot and scrolling-texture tools as
 * they run inside the player. Most tests start through StartPlayer, which resets the engine,
 * starts the given mode (null for the default start) and waits 2 s for the main menu. LevelCreator
 * is driven by levelcreator commands through Program.Run, which set its platform, points and name
 * and run create, save, delete and load. Results are read straight from the built meshes, render
 * textures, shader globals and animations.
 */
using System.Linq;
using Scaffolding;
using UnityEngine;
using Xunit;

// J18 scene and editor tools, each run from where the scene (or the prefab) holds it; LevelCreator from host's driver.
public class ToolsTests
{
    /// <summary>
    /// Prefix for paths under the main menu view.
    /// </summary>
    const string M = "ViewManager/MainMenuView/";

    /// <summary>
    /// Mode defaults to null, the same start StartTests uses for the splash and main menu.
    /// </summary>
    static void StartPlayer(Mode? mode = null)
    {
        Engine.Reset();
        Program.Start(mode);
        Program.Run("wait 2");
    }

    [Fact]
    public void LevelCreatorBuildsRecolorsAndDeletesChunkInEditModeOnly()
    {
        StartPlayer();
        foreach (string line in new[] { "platform IPhone", "point -10 0", "point -5 1", "point 0 0", "point 5 1", "point 10 0" })
        {
            Program.Run("levelcreator " + line);
        }
        LevelCreator tool = Object.FindObjectOfType<LevelCreator>();
        // Calling CreateMesh directly builds nothing; only the create command produces a chunk.
        tool.CreateMesh();
        Assert.Equal(0, tool.transform.childCount);

        Program.Run("levelcreator create");
        // With the IPhone platform the safe height is 640.
        Assert.Equal(640, tool.SafeHeight);
        Mesh mesh = tool.GetComponentInChildren<MeshFilter>().sharedMesh;
        // Five points give five triangles of three vertices each, indexed 0 to 14 in order, with
        // each triangle's first vertex at z 1 and one colour per vertex.
        Assert.Equal(Enumerable.Range(0, 15), mesh.triangles);
        Assert.All(Enumerable.Range(0, 5), t => Assert.Equal(1f, mesh.vertices[t * 3].z));
        Assert.Equal(15, mesh.colors.Length);
        Assert.Contains(mesh.vertices, v => Mathf.Abs(v.x + 8.64f) < 0.01f && Mathf.Abs(v.y + 5.4f) < 0.01f);
        Assert.NotNull(tool.GetComponentInChildren<MeshCollider>());

        Color[] first = mesh.colors;
        // A second create replaces the chunk, leaving one child.
        Program.Run("levelcreator create");
        Assert.Equal(1, tool.transform.childCount);
        mesh = tool.GetComponentInChildren<MeshFilter>().sharedMesh;
        // The first 11 colours carry over from the previous chunk, and the rest are white.
        Assert.Equal(first.Take(11), mesh.colors.Take(11));
        Assert.All(mesh.colors.Skip(11), c => Assert.Equal(Color.white, c));

        // A point taken out in the inspector: the smaller chunk keeps the colours it has room for.
        Color[] second = mesh.colors;
        // With four points the chunk has 12 vertices; the first 8 colours carry over.
        tool.LevelPoint.RemoveAt(4);
        Program.Run("levelcreator create");
        mesh = tool.GetComponentInChildren<MeshFilter>().sharedMesh;
        Assert.Equal(12, mesh.colors.Length);
        Assert.Equal(second.Take(8), mesh.colors.Take(8));

        // delete removes the chunk and also clears the point list.
        Program.Run("levelcreator delete");
        Assert.Equal(0, tool.transform.childCount);
        Assert.Empty(tool.LevelPoint);

        // A smaller chunk after the delete gets colours of its own.
        foreach (string line in new[] { "point -10 0", "point 0 1", "point 10 0", "create" })
        {
            Program.Run("levelcreator " + line);
        }
        // Three points give 9 vertices and 9 fresh colours.
        Assert.Equal(9, tool.GetComponentInChildren<MeshFilter>().sharedMesh.colors.Length);
        Assert.NotNull(tool.GetComponentInChildren<MeshCollider>());
    }

    // A chunk from the tool's own points is saved, loaded back by its name and streamed in a race under it.
    [Fact]
    public void LevelCreatorSavesChunkThatLoadsBackAndRaceStreams()
    {
        StartPlayer();
        Vector2[] points = { new Vector2(-10, 0), new Vector2(-3, 2), new Vector2(4, 1), new Vector2(10, 0) };
        // This name becomes the file that save writes and load reads, TrackPiece9Saved.asset.json
        // under Resources/LevelFiles.
        Program.Run("levelcreator name TrackPiece9Saved");
        foreach (Vector2 p in points)
        {
            Program.Run("levelcreator point " + p.x + " " + p.y);
        }
        foreach (string line in new[] { "create", "save", "delete", "load TrackPiece9Saved" })
        {
            Program.Run("levelcreator " + line);
        }
        LevelCreator tool = Object.FindObjectOfType<LevelCreator>();
        // After delete and load, the points equal the four written ones exactly.
        Assert.Equal(points, tool.LevelPoint);
        Assert.NotNull(tool.GetComponentInChildren<MeshCollider>());
        try
        {
            RaceTests.Terrain(RaceTests.Rover("PlayerSurface1"));
            Assert.Contains(GameObject.Find("ViewManager/TerrainView/Track").GetComponentsInChildren<PolygonCollider2D>(), c => c.name == "TrackPiece9Saved");
        }
        finally
        {
            // Runs even when the race assertions fail, so other tests stream from their usual
            // chunk set.
            System.IO.File.Delete(Application.dataPath + "/Resources/LevelFiles/TrackPiece9Saved.asset.json");
        }
    }

    // Save leaves no data behind; loading it then builds nothing and goes on.
    [Fact]
    public void SceneLoadAfterSaveOfNothingBuildsNothing()
    {
        StartPlayer();
        LoadAndSaveScene scene = new GameObject("Scene").AddComponent<LoadAndSaveScene>();
        // The Shape count taken after Save must be unchanged after Load.
        scene.Save();
        int roots = Object.FindObjectsOfType(typeof(Shape)).Length;
        scene.Load();
        Assert.Equal(roots, Object.FindObjectsOfType(typeof(Shape)).Length);
    }

    [Fact]
    public void GlowEffectsBlurIntoGlobalGlowAndCompositeWithStrength()
    {
        StartPlayer();
        GlowImageEffect glow = GameObject.Find("GlowCamera").GetComponent<GlowImageEffect>();
        // B is 960×540, and C is half that at 480×270.
        Assert.Equal(new[] { 960, 540, 480, 270 }, new[] { glow.customGrabRenderTextureB.width, glow.customGrabRenderTextureB.height,
            glow.customGrabRenderTextureC.width, glow.customGrabRenderTextureC.height });
        Assert.Same(glow.customGrabRenderTextureD, Shader.GetGlobalTexture("_Glow"));
        Assert.Equal(320, glow.customGrabRenderTextureD.width);
        // Off and on again, as the editor does on a reload: the earlier textures are let go.
        RenderTexture first = glow.customGrabRenderTextureB;
        // Turning the effect off and on re-creates its textures; the old B is destroyed, which
        // Unity's == reports as null.
        glow.enabled = false;
        glow.enabled = true;
        Assert.True(first == null);

        // The new strength reaches the global _GlowStrength within one short wait.
        GameObject.Find("MeshCamera").GetComponent<GlowImageEffectFinal>().GlowStrength = 2.5f;
        Program.Run("wait 0.02");
        Assert.Equal(2.5f, Shader.GetGlobalFloat("_GlowStrength"));
    }

    [Fact]
    public void MeshMergerMergesParallaxHillsAndTheirCopyIntoOneSkinnedMesh()
    {
        StartPlayer(Mode.SinglePlayer);
        Object.FindObjectOfType<ViewManager>().RequestView<TerrainView>();
        Program.Run("wait 2");
        GameObject parallax = GameObject.Find("ViewManager/TerrainView/Parallax");
        MeshFilter[] sources = parallax.GetComponent<MeshMerger>().meshFilters;
        Mesh merged = parallax.GetComponent<SkinnedMeshRenderer>().sharedMesh;

        // Two source meshes of 5 vertices each merge into 10 vertices.
        Assert.Equal(2, sources.Length);
        Assert.Equal(10, merged.vertexCount);
        // The second mesh's triangles are the first's pattern shifted by 5.
        Assert.Equal(new[] { 0, 1, 2, 0, 2, 4, 2, 3, 4, 5, 6, 7, 5, 7, 9, 7, 8, 9 }, merged.triangles);
        Assert.Equal(10, merged.uv.Length);
        // Source colours go through Color32, so they compare at the 8-bit precision the merged
        // mesh stores.
        Assert.Equal(sources.SelectMany(f => f.sharedMesh.colors).Select(c => (Color)(Color32)c), merged.colors);
        // Vertices bind to bone 0 or 1 by the source they came from; the sources' renderers are
        // turned off and their transforms become the bones.
        Assert.Equal(new[] { 0, 0, 0, 0, 0, 1, 1, 1, 1, 1 }, merged.boneWeights.Select(w => w.boneIndex0));
        Assert.All(sources, f => Assert.False(f.renderer.enabled));
        Assert.Equal(sources.Select(f => f.transform), parallax.GetComponent<SkinnedMeshRenderer>().bones);
    }

    [Fact]
    public void TriggerPlaysAndRewindsTheNamedClipOnTheNamedObject()
    {
        StartPlayer();
        Animation logo = GameObject.Find(M + "Logo").GetComponent<Animation>();
        // With 0 1 the LogoPulse clip plays on the logo.
        Program.Run("send Triggers trigger 0 1");
        Program.Run("wait 0.5");
        Assert.True(logo.IsPlaying("LogoPulse"));

        // Changing the second argument to 0 switches to LogoIntro and stops LogoPulse at once;
        // LogoIntro has ended by 1.1 s later.
        Program.Run("send Triggers trigger 0 0");
        Assert.True(logo.IsPlaying("LogoIntro"));
        Assert.False(logo.IsPlaying("LogoPulse"));
        Program.Run("wait 1.1");
        Assert.False(logo.isPlaying);
    }

    [Fact]
    public void FadeOverlayOverTerrainTypesOutAttractorTipsOneAfterAnother()
    {
        StartPlayer(Mode.SinglePlayer);
        ViewManager views = Object.FindObjectOfType<ViewManager>();
        // The CPU players are removed at once, before the terrain view is requested, as
        // RaceTests.Terrain does.
        Object.DestroyImmediate(GameObject.Find("ViewManager").transform.Find("TerrainView/CPUPlayers").gameObject);
        views.RequestView<TerrainView>();
        Program.Run("wait 1");
        Program.Run("overlay FadeOutOverlay");
        Program.Run("wait 1");
        tk2dTextMesh body = GameObject.Find("ViewManager/FadeOutOverlay/Tips/tipNumTXT/tipTXT").GetComponent<tk2dTextMesh>();
        Assert.Equal("TIP:", GameObject.Find("ViewManager/FadeOutOverlay/Tips/tipNumTXT").GetComponent<tk2dTextMesh>().text);
        // The candidate tips are every localised content key whose name starts with
        // attractor_tip_.
        string[] tips = System.Enum.GetNames(typeof(CMSConstants.ContentKey)).Where(n => n.StartsWith("attractor_tip_"))
            .Select(n => CMSProxy.Instance.GetLocalisedString(n)).ToArray();
        // One second in, a tip is still being typed: the text ends in an underscore and is a
        // strict prefix of some tip.
        Assert.EndsWith("_", body.text);
        Assert.Contains(tips, t => t.StartsWith(body.text.TrimEnd('_')) && t != body.text.TrimEnd('_'));

        // Four seconds in, the first tip is complete; 8.5 s later a different tip is being typed
        // and is over 5 characters long.
        Program.Run("wait 3");
        string first = body.text;
        Assert.Contains(first, tips);
        Program.Run("wait 8.5");
        Assert.True(body.text.Length > 5);
        Assert.Contains(tips, t => t != first && t.StartsWith(body.text.TrimEnd('_')));
    }

    [Fact]
    public void WheelPivotHoldsTheHubToItsWheel()
    {
        Engine.Reset();
        GameObject wheel = new GameObject("Circle");
        // The wheel is turned 30° and the hub 90° locally; after one step the hub's world angle is
        // 30°, so the pivot undoes the hub's own turn.
        wheel.transform.rotation = Quaternion.Euler(0, 0, 30);
        GameObject hub = (GameObject)Object.Instantiate(Resources.Load("GameAssets/InnerWheel"));
        hub.transform.parent = wheel.transform;
        hub.transform.localRotation = Quaternion.Euler(0, 0, 90);
        // One frame is enough for the pivot to run.
        Engine.Step();
        Assert.Equal(30f, hub.transform.rotation.eulerAngles.z, 3);
    }

    [Fact]
    public void MenuStarsScrollTheirTextureAndWrap()
    {
        StartPlayer();
        // The offset has already scrolled past 0.05 since the menu opened.
        Material stars = GameObject.Find(M + "Stars").renderer.material;
        Assert.True(stars.mainTextureOffset.x > 0.05f);
        stars.mainTextureOffset = new Vector2(0.5f, 0f);
        GameObject.Find(M + "Stars").GetComponent<ScrollUVCoords>().Offset = new Vector2(0.3f, 0.1f);
        Program.Run("wait 0.02");
        // Each 0.02 s wait adds Offset once, so 0.5 + 0.3 gives 0.8.
        Assert.Equal(0.8f, stars.mainTextureOffset.x, 4);
        Program.Run("wait 0.02");
        // The next step would give 1.1 in x; it wraps to 0, not 0.1, while y reaches 0.2.
        Assert.Equal(new Vector2(0f, 0.2f), stars.mainTextureOffset);
    }
}
