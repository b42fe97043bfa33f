// Stand-in Unity player's part (host/): the LevelCreator editor window's part, which is absent here. It makes the tool's
// object (with its inspector's outline colour and empty gravel list), picks the design platform, clicks points in and
// presses Create, Delete, Save and Load, with the editor not playing and the Game view sized to the platform.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class LevelCreatorDriver
{
    // w: "levelcreator platform NAME", "levelcreator point X Y" (world), "levelcreator create", "levelcreator delete",
    // "levelcreator name NAME", "levelcreator save", "levelcreator load NAME".
    public static LevelCreator Run(string[] w)
    {
        LevelCreator tool = UnityEngine.Object.FindObjectOfType<LevelCreator>();
        if (tool == null)
        {
            tool = new GameObject("LevelCreator").AddComponent<LevelCreator>();
            tool.SelectedColor = Color.white;
            tool.GravelAreas = new List<GravelAreaVO>();
        }
        Application.isPlaying = false;
        int width = Screen.width, height = Screen.height;
        try
        {
            switch (w[1])
            {
                case "platform":
                    tool.Platform = Enum.Parse<LevelCreator.DesignPlatform>(w[2]);
                    tool.ChangeDesignPlatform();
                    break;
                case "point":
                    tool.AddToLevelPoint(new Vector2(float.Parse(w[2], CultureInfo.InvariantCulture), float.Parse(w[3], CultureInfo.InvariantCulture)));
                    break;
                case "create":
                    Screen.SetResolution(1024, tool.SafeHeight, true);
                    tool.CreateMesh();
                    break;
                case "delete":
                    tool.DeleteMesh();
                    break;
                case "name":
                    tool.LevelName = w[2];
                    break;
                case "save":
                    tool.SaveMesh();
                    break;
                case "load":
                    Screen.SetResolution(1024, tool.SafeHeight, true);
                    tool.LoadMesh(w[2]);
                    break;
                default:
                    throw new ArgumentException("unknown levelcreator command");
            }
        }
        finally
        {
            Application.isPlaying = true;
            Screen.SetResolution(width, height, true);
        }
        MeshFilter chunk = tool.GetComponentInChildren<MeshFilter>();
        Mesh mesh = chunk != null ? chunk.sharedMesh : null;
        Console.WriteLine("levelcreator: " + tool.LevelName + ", " + tool.Platform + " safe height " + tool.SafeHeight + ", " + tool.LevelPoint.Count + " points, "
            + (mesh == null ? "no chunk" : "chunk " + mesh.vertexCount + " vertices " + mesh.triangles.Length / 3 + " triangles " + mesh.colors.Length
            + " colours" + (chunk.GetComponent<MeshCollider>() != null ? ", MeshCollider" : "")));
        return tool;
    }
}
