/*
 * Creates a mesh object for a disc or ring sector plus an outline child, and regenerates both in
 * place when the size or arc changes. The BuildCircle2D overloads fill in defaults and end in the
 * four-argument one. Those defaults are the configured wheel radius, a solid disc, zero width and
 * 100 percent. That overload adds the components, then calls RebuildCircle2D. RebuildCircle2D
 * reads wheelSegments on each call, rewrites the mesh, sets the Shape's Radius, Area and Points,
 * and ends with ResizeLoopsFromPoints. It relies on the MeshFilter, Shape and "CircleOutline"
 * child that BuildCircle2D adds.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Builds "Circle" objects: a disc, or a ring of the given width, optionally only percent of the
/// way round. Vertices come in pairs: even ones at the centre (or on the inner loop), odd ones on
/// the rim, so callers can resize the rim alone. A child "CircleOutline" loop follows the rim.
/// </summary>
public class CircleBuilder : MonoBehaviour
{
    /// <summary>
    /// Outline thickness as a fraction of the radius: radius 2 gives a 0.2 band outside the rim.
    /// </summary>
    private const float OUTLINE_WIDTH = 0.1f;

    private static CircleBuilder _instance;

    public Color VertexColor = Color.white;

    public static CircleBuilder Instance
    {
        get
        {
            // Unity's == also reports a destroyed component as null, so a destroyed instance is
            // searched for again; with none in the scene Instance stays null.
            if (_instance == null)
            {
                _instance = FindObjectOfType<CircleBuilder>();
            }
            return _instance;
        }
    }

    public Shape BuildCircle2D()
    {
        return BuildCircle2D(CMSProxy.Instance.GetConfigVO().defaultWheelRadius, false);
    }

    public Shape BuildCircle2D(float radius, bool ring)
    {
        return BuildCircle2D(radius, ring, 0f);
    }

    public Shape BuildCircle2D(float radius, bool ring, float width)
    {
        return BuildCircle2D(radius, ring, width, 100f);
    }

    public Shape BuildCircle2D(float radius, bool ring, float width, float percent)
    {
        GameObject obj = new GameObject("Circle");
        obj.AddComponent<MeshFilter>().mesh = new Mesh();
        obj.AddComponent<MeshRenderer>();
        Shape shape = obj.AddComponent<Shape>();
        shape.BuiltGameObject = obj;

        GameObject outline = new GameObject("CircleOutline");
        outline.AddComponent<MeshFilter>().mesh = new Mesh();
        outline.AddComponent<MeshRenderer>();
        outline.transform.parent = obj.transform;
        outline.transform.localPosition = Vector3.zero;

        RebuildCircle2D(obj, radius, ring, width, percent);
        return shape;
    }

    public void RebuildCircle2D(GameObject obj, float radius, bool ring, float width, float percent)
    {
        // Segments scale with the clamped percent: wheelSegments 40 at 25 percent gives 40 × 25 /
        // 100 = 10, while 0 percent gives 0, raised to 1 so the arrays are never empty.
        int segments = Mathf.Max(1, Mathf.CeilToInt(CMSProxy.Instance.GetConfigVO().wheelSegments * Mathf.Clamp(percent, 0f, 100f) / 100f));
        float arc = Mathf.Clamp(percent, 0f, 100f) / 100f * Mathf.PI * 2f;
        float inner = ring ? radius - width : 0f;

        // One inner and one rim vertex per column; on a full circle the last column lands on the
        // first but stays separate so UVs run from 0 to 1.
        Vector3[] vertices = new Vector3[(segments + 1) * 2];
        Color[] colors = new Color[vertices.Length];
        Vector2[] uv = new Vector2[vertices.Length];
        int[] triangles = new int[segments * 6];
        for (int i = 0; i <= segments; i++)
        {
            // Clockwise from the top.
            float angle = Mathf.PI / 2f - arc * i / segments;
            Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
            vertices[i * 2] = direction * inner;
            vertices[i * 2 + 1] = direction * radius;
            colors[i * 2] = VertexColor;
            colors[i * 2 + 1] = VertexColor;
            uv[i * 2] = new Vector2((float)i / segments, 0f);
            uv[i * 2 + 1] = new Vector2((float)i / segments, 1f);
            if (i < segments)
            {
                // Each segment is a quad between columns i and i + 1 split in two, e.g. i = 0
                // gives (0, 1, 3) and (0, 3, 2); on a disc the second has two corners at the
                // centre and no area.
                int t = i * 6;
                triangles[t] = i * 2;
                triangles[t + 1] = i * 2 + 1;
                triangles[t + 2] = i * 2 + 3;
                triangles[t + 3] = i * 2;
                triangles[t + 4] = i * 2 + 3;
                triangles[t + 5] = i * 2 + 2;
            }
        }

        Mesh mesh = obj.GetComponent<MeshFilter>().mesh;
        // Clearing first lets the new vertex array be smaller than the old one without the old
        // triangles pointing past it.
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.colors = colors;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        Shape shape = obj.GetComponent<Shape>();
        shape.Radius = radius;
        // Area of the true ring sector, not the polygon: radius 2, solid, full circle gives (4 −
        // 0) × 2π / 2 = 4π.
        shape.Area = (radius * radius - inner * inner) * arc / 2f;
        List<Vector2> points = new List<Vector2>();
        // A full circle's last rim vertex repeats the first, so the outline leaves it out.
        int rimCount = percent >= 100f ? segments : segments + 1;
        for (int i = 0; i < rimCount; i++)
        {
            points.Add(vertices[i * 2 + 1]);
        }
        shape.Points = points.ToArray();

        ResizeLoopsFromPoints(new List<Vector3>(vertices), obj, radius);
    }

    /// <summary>
    /// Rebuilds the outline loop on the rim vertices (the odd ones) of the given mesh vertices.
    /// </summary>
    public void ResizeLoopsFromPoints(List<Vector3> vertices, GameObject obj, float radius)
    {
        Transform outline = obj.transform.FindChild("CircleOutline");
        if (outline == null)
        {
            return;
        }

        List<Vector3> loop = new List<Vector3>();
        List<int> triangles = new List<int>();
        for (int i = 1; i < vertices.Count; i += 2)
        {
            Vector3 rim = vertices[i];
            loop.Add(rim);
            loop.Add(rim.normalized * (rim.magnitude + OUTLINE_WIDTH * radius));
            // Pairs are rim then outer vertex, so v is this rim point and v + 2, v + 3 belong to
            // the next pair; n rim points make n − 1 quads.
            if (i + 2 < vertices.Count)
            {
                int v = loop.Count - 2;
                triangles.AddRange(new int[] { v, v + 1, v + 3, v, v + 3, v + 2 });
            }
        }

        Mesh mesh = outline.GetComponent<MeshFilter>().mesh;
        mesh.Clear();
        mesh.vertices = loop.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateBounds();
    }
}
