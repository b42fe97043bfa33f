/*
 * Turns a list of 2D points into a flat filled mesh on a new GameObject and hands back a Shape
 * through a callback. BuildMesh2D copies the points into a MeshBuilderVO and either calls Build at
 * once or queues it for Update. Update runs on the main thread, so the thread flag only defers the
 * work. Build filters if asked and triangulates with Poly2Tri. It then fills the mesh and the
 * Shape's points, polygon, area and bounds. _building holds the new object until the callback
 * returns, and ResetIfFailure relies on that.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Poly2Tri;
using Scaffolding.Geometry;

/// <summary>
/// Triangulates a closed outline and builds a "DrawnObject" with a mesh and a Shape. Without thread
/// the callback runs inside BuildMesh2D, so exceptions thrown by the callback reach the caller;
/// threaded builds wait in a queue and run in order on the next Update.
/// </summary>
public class MeshBuilder : MonoBehaviour
{
    private static MeshBuilder _instance;

    private Queue<MeshBuilderVO> _queue = new Queue<MeshBuilderVO>();
    /// <summary>
    /// Non-null outside Build only when a build threw after creating its object.
    /// </summary>
    private GameObject _building;

    public static MeshBuilder Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MeshBuilder>();
            }
            return _instance;
        }
    }

    public void BuildMesh2D(List<Vector2> points, Action<Shape> completedHandler, Color col, bool filter = false, bool thread = false)
    {
        MeshBuilderVO vo = new MeshBuilderVO();
        // Copied because Build may remove the closing point from this list.
        vo.Points = new List<Vector2>(points);
        vo.CompletedHandler = completedHandler;
        vo.Col = col;
        vo.Filter = filter;
        vo.Thread = thread;

        if (thread)
        {
            _queue.Enqueue(vo);
        }
        else
        {
            Build(vo);
        }
    }

    /// <summary>
    /// Drops the queued builds and the object a failed build left behind.
    /// </summary>
    public void ResetIfFailure()
    {
        _queue.Clear();
        if (_building != null)
        {
            Destroy(_building);
            _building = null;
        }
    }

    void Update()
    {
        // If a build throws, the builds still queued wait for the next Update unless
        // ResetIfFailure clears them.
        while (_queue.Count > 0)
        {
            Build(_queue.Dequeue());
        }
    }

    private void Build(MeshBuilderVO vo)
    {
        List<Vector2> points = vo.Filter ? LineFilter.Filter(vo.Points) : vo.Points;
        // A closing point equal to the first is dropped, e.g. [A, B, C, A] becomes [A, B, C]; an
        // empty list throws at points[0] below, before any object exists.
        if (points.Count > 1 && points[0] == points[points.Count - 1])
        {
            points.RemoveAt(points.Count - 1);
        }

        List<PolygonPoint> polygonPoints = new List<PolygonPoint>();
        Vector2 uvBounds = Vector2.zero;
        Vector2 min = points[0];
        Vector2 max = points[0];
        for (int i = 0; i < points.Count; i++)
        {
            // The index lets triangle corners map back to vertex indices below.
            polygonPoints.Add(new PolygonPoint(points[i].x, points[i].y, i));
            // Largest absolute x and y, so UVs map −bounds..bounds onto 0..1 around the origin,
            // not around the shape: x from 1 to 3 gives u from 0.67 to 1.
            uvBounds = Vector2.Max(uvBounds, new Vector2(Mathf.Abs(points[i].x), Mathf.Abs(points[i].y)));
            min = Vector2.Min(min, points[i]);
            max = Vector2.Max(max, points[i]);
        }

        Polygon polygon = new Polygon(polygonPoints);
        P2T.Triangulate(polygon);

        // Made after triangulation, so a Poly2Tri exception leaves no object behind.
        _building = new GameObject("DrawnObject");

        Vector3[] vertices = new Vector3[points.Count];
        Vector2[] uv = new Vector2[points.Count];
        Color[] colors = new Color[points.Count];
        for (int i = 0; i < points.Count; i++)
        {
            vertices[i] = points[i];
            uv[i] = new Vector2((points[i].x / uvBounds.x + 1f) / 2f, (points[i].y / uvBounds.y + 1f) / 2f);
            colors[i] = vo.Col;
        }

        // Poly2Tri winds counter-clockwise; the mesh faces the camera with clockwise triangles.
        float area = 0;
        int[] triangles = new int[polygon.Triangles.Count * 3];
        for (int i = 0; i < polygon.Triangles.Count; i++)
        {
            DelaunayTriangle triangle = polygon.Triangles[i];
            triangles[i * 3] = triangle.Points[0].Index;
            triangles[i * 3 + 1] = triangle.Points[2].Index;
            triangles[i * 3 + 2] = triangle.Points[1].Index;
            TriangulationPoint a = triangle.Points[0], b = triangle.Points[1], c = triangle.Points[2];
            // Half the absolute cross product per triangle, summed: (0,0), (2,0), (0,2) gives |2·2
            // − 0·0| / 2 = 2.
            area += Mathf.Abs((b.Xf - a.Xf) * (c.Yf - a.Yf) - (b.Yf - a.Yf) * (c.Xf - a.Xf)) / 2f;
        }

        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.colors = colors;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        _building.AddComponent<MeshFilter>().mesh = mesh;
        _building.AddComponent<MeshRenderer>();

        Shape shape = _building.AddComponent<Shape>();
        shape.BuiltGameObject = _building;
        shape.Points = points.ToArray();
        shape.Polygon = polygon;
        shape.Area = area;
        // Size of the axis-aligned box, not its position.
        shape.BoundingBox = max - min;
        shape.UVBounds = uvBounds;

        // If the callback throws, _building is not cleared and ResetIfFailure can destroy it.
        if (vo.CompletedHandler != null)
        {
            vo.CompletedHandler(shape);
        }
        _building = null;
    }
}
