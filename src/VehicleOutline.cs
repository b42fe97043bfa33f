/*
 * Builds the decorative border of a drawn vehicle body out of several child meshes that all use
 * the body's own material. Setup must run first: it takes the material from this object's
 * MeshRenderer, creates the child objects and their empty meshes, and initialises the vertex
 * buffers. AddLine smooths a closed point loop and builds every border band from that one loop.
 * AddSegment adds one separate feathered quad mesh per inner edge under the inner-line container.
 * Update re-pins the children's local depths and rotations every frame so the layers keep a fixed
 * stacking order over the body.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class VehicleOutline : MonoBehaviour
{
    /// <summary>
    /// This is the material/texture applied to the drawn lines
    /// </summary>
    public Material material;
    public Material glowMaterial;
    public Color color;

    public float edgeSoftness=0.5f;
    /// <summary>
    /// Full stroke thickness in world units. AddSegment draws a solid band out to width/1.5 on each
    /// side of an edge and fades it out to width/1.25, e.g. 0.25 gives solid to about 0.167 and
    /// transparent at 0.2.
    /// </summary>
    public float width=0.25f;
    /// <summary>
    /// Overwritten with 0.5 on every AddLine call, so an Inspector value never reaches the glow
    /// meshes.
    /// </summary>
    public float glowWidth=0.5f;

    private Mesh _mesh;
    private Mesh _lineMesh2;
    private MeshFilter _meshFilter;
    
    /// <summary>
    /// Scratch buffers for AddSegment, replaced with new lists at the start of each segment, so
    /// each edge's indices start at 0 in its own mesh.
    /// </summary>
    private List<Vector3> _vertices;
    private List<Vector2> _uvs;
    private List<int> _tris;
    private List<Color> _colours;
    
    private Vector3 _prevPoint;
    private List<Vector3> _points;
    
    private Vector3 _leftOuterEdge;
    private Vector3 _leftInnerEdge;
    private Vector3 _centerLeft;
    private Vector3 _centerRight;
    private Vector3 _rightOuterEdge;
    private Vector3 _rightInnerEdge;
    private GameObject _outline;
    private Vector3 _lastDir;
    private GameObject _line;
    private GameObject _line2;
    private GameObject _innerLine;
    private GameObject _glowTop;
    private GameObject _glowBottom;
    private GameObject _fadeTop;
    private GameObject _fadeBottom;
    private Mesh _innerLineMesh;
    private Mesh _fadeMesh1;
    private Mesh _fadeMesh2;
    private GameObject _outerLine1;
    private Mesh _outerLineMesh1;
    private GameObject _outerLine2;
    private Mesh _outerLineMesh2;
    /// <summary>
    /// Depth for the next inner-edge object; it grows by 0.004 per AddSegment call so every edge
    /// sits at its own z.
    /// </summary>
    private float _innerLineDepth;

    public void Setup()
    {
        _outline = new GameObject();
        _outline.name = "Outline";
        _outline.transform.parent = this.transform;
        _outline.transform.localPosition = new Vector3(0, 0, 2000);
        _meshFilter = _outline.AddComponent<MeshFilter>();
        
        _mesh = new Mesh();
        _mesh.name = "LineMesh";
        _meshFilter.mesh = _mesh;

        // Requires a MeshRenderer on this object; the Inspector value of material is replaced by
        // that renderer's shared material before any child uses it.
        material = this.gameObject.GetComponent<MeshRenderer>().sharedMaterial;
        MeshRenderer meshRenderer = _outline.AddComponent<MeshRenderer>();
        meshRenderer.material = material;

        _vertices = new List<Vector3>();
        _uvs = new List<Vector2>();
        _tris = new List<int>();
        _colours = new List<Color>();
        
        _fadeMesh1 = new Mesh();
        _fadeMesh2 = new Mesh();
        _lineMesh2 = new Mesh();
        _innerLineMesh = new Mesh();
        _outerLineMesh1 = new Mesh();
        _outerLineMesh2 = new Mesh();

        _line2 = new GameObject();
        MeshFilter lineFilter2 = _line2.AddComponent<MeshFilter>();
        lineFilter2.mesh = _lineMesh2;

        MeshRenderer lineRenderer2 = _line2.AddComponent<MeshRenderer>();
        lineRenderer2.material = material;

        // World position is set before parenting, and Unity keeps the world position when
        // parenting by default; Update overwrites the local position each frame anyway.
        _line2.transform.position = new Vector3(0, 0, 2000);
        _line2.transform.parent = this.transform;
        _line2.name = "LineMesh2";

        _innerLine = new GameObject();
        MeshFilter innerLineFilter = _innerLine.AddComponent<MeshFilter>();
        innerLineFilter.mesh = _innerLineMesh;

        MeshRenderer innerLineMeshRenderer = _innerLine.AddComponent<MeshRenderer>();
        innerLineMeshRenderer.material = material;

        // Container for the per-edge objects that AddSegment creates; its own mesh is never filled
        // in this class.
        _innerLine.transform.position = new Vector3(0, 0, 0);
        _innerLine.transform.parent = this.transform;
        _innerLine.name = "_innerLine";

        _glowTop = new GameObject();
        MeshFilter fadeFilter1 = _glowTop.AddComponent<MeshFilter>();
        fadeFilter1.mesh = _fadeMesh1;

        MeshRenderer fadeRenderer1 = _glowTop.AddComponent<MeshRenderer>();
        fadeRenderer1.material = material;

        _glowTop.transform.position = new Vector3(0, 0, 2000);
        _glowTop.transform.parent = this.transform;
        _glowTop.name = "glowMesh1";

        _glowBottom = new GameObject();
        MeshFilter fadeFilter2 = _glowBottom.AddComponent<MeshFilter>();
        fadeFilter2.mesh = _fadeMesh2;

        MeshRenderer fadeRenderer2 = _glowBottom.AddComponent<MeshRenderer>();
        fadeRenderer2.material = material;

        _glowBottom.transform.position = new Vector3(0, 0, 2000);
        _glowBottom.transform.parent = this.transform;
        _glowBottom.name = "glowMesh2";

        _outerLine1 = new GameObject();
        MeshFilter outlineFilter1 = _outerLine1.AddComponent<MeshFilter>();
        outlineFilter1.mesh = _outerLineMesh1;

        MeshRenderer outlineRenderer1 = _outerLine1.AddComponent<MeshRenderer>();
        outlineRenderer1.material = material;

        _outerLine1.transform.position = new Vector3(0, 0, 2000);
        _outerLine1.transform.parent = this.transform;
        _outerLine1.name = "outerLineMesh1";

        _outerLine2 = new GameObject();
        MeshFilter outlineFilter2 = _outerLine2.AddComponent<MeshFilter>();
        outlineFilter2.mesh = _outerLineMesh2;

        MeshRenderer outlineRenderer2 = _outerLine2.AddComponent<MeshRenderer>();
        outlineRenderer2.material = material;

        _outerLine2.transform.position = new Vector3(0, 0, 2000);
        _outerLine2.transform.parent = this.transform;
        _outerLine2.name = "outerLineMesh2";
    }

    /// <summary>
    /// Appends indices for one quad, or three stacked quads when alias is set, as triangles (0,1,2)
    /// and (1,3,2) offset by the current vertex count. It must run before the quad's vertices are
    /// added: AddSegment calls it on freshly cleared lists, so the offsets are 0, 4 and 8, matching
    /// the 4 or 12 vertices added afterwards.
    /// </summary>
    private void AddTris(bool alias)
    {
        int count = _vertices.Count;
        _tris.Add(count);
        _tris.Add(count + 1);
        _tris.Add(count + 2);
        _tris.Add(count + 1);
        _tris.Add(count + 3);
        _tris.Add(count + 2);

        if (alias)
        {
            count += 4;
            _tris.Add(count);
            _tris.Add(count + 1);
            _tris.Add(count + 2);
            _tris.Add(count + 1);
            _tris.Add(count + 3);
            _tris.Add(count + 2);
            count += 4;
            _tris.Add(count);
            _tris.Add(count + 1);
            _tris.Add(count + 2);
            _tris.Add(count + 1);
            _tris.Add(count + 3);
            _tris.Add(count + 2);
        }
    }

    /// <summary>
    /// Four UV corners per quad in the same corner order as the vertices, keeping the UV count
    /// equal to the vertex count: 4 without alias, 12 with it.
    /// </summary>
    private void AddUVS(bool alias)
    {
        _uvs.Add(new Vector2(1, 0));
        _uvs.Add(new Vector2(0, 1));
        _uvs.Add(new Vector2(1, 1));
        _uvs.Add(new Vector2(0, 0));

        if (alias)
        {
            _uvs.Add(new Vector2(1, 0));
            _uvs.Add(new Vector2(0, 1));
            _uvs.Add(new Vector2(1, 1));
            _uvs.Add(new Vector2(0, 0));
            _uvs.Add(new Vector2(1, 0));
            _uvs.Add(new Vector2(0, 1));
            _uvs.Add(new Vector2(1, 1));
            _uvs.Add(new Vector2(0, 0));
        }
    }

    /// <summary>
    /// Colours must follow AddSegment's vertex order. With alias, the outer two vertices of each
    /// feather quad get the fully transparent copy and the inner two the opaque colour, so the edge
    /// fades from solid at width/1.5 to clear at width/1.25. The colour is converted to HSBColor
    /// and back before use.
    /// </summary>
    private void AddColor(bool alias)
    {
        Color c = color;
        HSBColor currentColor = HSBColor.FromColor(c);
        c = HSBColor.ToColor(currentColor);
        
        Color c2 = c;
        c2.a = 0;

        if (alias)
        {
            _colours.Add(c2); 
            _colours.Add(c2); 
            _colours.Add(c); 
            _colours.Add(c);
        }

        _colours.Add(c);
        _colours.Add(c);
        _colours.Add(c);
        _colours.Add(c);
       
        if (alias)
        {
            _colours.Add(c2);
            _colours.Add(c2);
            _colours.Add(c);
            _colours.Add(c);
        }
    }

    /// <summary>
    /// Cubic Bézier point with weights (1-t)^3, 3(1-t)^2 t, 3(1-t) t^2 and t^3 on p0..p3. AddLine
    /// passes p0 = p1 and p2 = p3, which keeps the point on the straight segment at fraction 3t^2 -
    /// 2t^3, e.g. t = 0.2 gives 0.104 and t = 0.8 gives 0.896.
    /// </summary>
    Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;

        Vector3 p = uuu * p0; //first term 
        p += 3 * uu * t * p1; //second term
        p += 3 * u * tt * p2; //third term
        p += ttt * p3; //fourth term

        return p;
    }

    /// <summary>
    /// Samples each polygon segment at t = 0.2 to 0.8, so the segment ends are left out and the
    /// loop chords across each sharp corner. Needs at least three points; with fewer no samples are
    /// produced and reading _points[0] throws.
    /// </summary>
    public void AddLine(List<Vector3> points, bool alias = true)
    {
       
        int count = 0;
        int pointCount = points.Count - 1;
        _points = new List<Vector3>();
        for (int i = count; i < pointCount; i++)
        {
            Vector3 p0 = points[i];
            Vector3 p1 = points[i];
            Vector3 p2 = points[i + 1];
            Vector3 p3 = points[i + 1];
            // The segment from points[0] to points[1] is skipped here; the closing bridge below
            // joins points[0] to the first sample instead.
            if (i == 0)
            {
                continue;
            }

            // The last iteration heads for points[0] rather than points[i + 1], so the final input
            // point is never sampled.
            if (i == (pointCount) - 1)
            {

                p2 = points[0];
                p3 = points[0];

                for (int j = 2; j <= 8; j++)
                {
                    float t = j / 10f;
                    _points.Add(CalculateBezierPoint(t, p0, p1, p2, p3));
                    
                }

                // Bridges from points[0] toward the first sample with t = 0.2 to 0.7; t = 0.7
                // lands 0.784 of the way, and the repeated first sample appended below finishes
                // the gap.
                p0 = points[0];
                p1 = points[0];
                p2 = _points[0];
                p3 = _points[0];
                for (int j = 2; j <= 7; j++)
                {
                    float t = j / 10f;
                    _points.Add(CalculateBezierPoint(t, p0, p1, p2, p3));
                  
                }
               
            }
            else
            {
                for (int j = 2; j <= 8; j++)
                {
                    float t = j / 10f;
                    _points.Add(CalculateBezierPoint(t, p0, p1, p2, p3));
                 
                }
            }
        }

    	// Repeating the first sample closes the ring so each line mesh ends where it starts.
    	Vector3 firstItem = _points[0];
    	_points.Add(firstItem);

        glowWidth = 0.5f;

        // Every band is built from the same _points, so the solid, outer and glow layers stay
        // aligned; each call targets its own mesh.
        Utils.BuildLineMesh(_points, color, _mesh, 0, width, false, false, true, false, false);
        Utils.BuildLineMesh(_points, color, _lineMesh2, width, 0, false, false, true, false, false);

        if(alias)
        {
            Utils.BuildLineMesh(_points, color, _outerLineMesh1, -width, width/0.9f, true, false, true, false, false);
            Utils.BuildLineMesh(_points, color, _outerLineMesh2, width/0.9f, -width, true, true, true, false, false);

            // Glow meshes are built only when PlatformProxy.IsSlowPlatform() is false, with alpha
            // forced to 1; otherwise they stay as Setup left them.
            if(!PlatformProxy.IsSlowPlatform())
            {
                Color c =color;
                c.a = 1;
                Utils.BuildLineMesh(_points, c, _fadeMesh1, 0, glowWidth, true, false, true, false, false);
                Utils.BuildLineMesh(_points, c, _fadeMesh2, glowWidth, 0, true, true, true, false, false);
            }
        }
    }

    /// <summary>
    /// Builds one inner edge as a standalone mesh on a new child object. The normal is the cross
    /// product of the two position vectors, which lies in the drawing plane only because the points
    /// still carry z = -2000 at this step: (0,0,-2000) to (1,0,-2000) gives (0,-2000,0), normalised
    /// to (0,-1,0), at right angles to the edge. Identical points give a zero normal and a
    /// collapsed quad.
    /// </summary>
    public void AddSegment(Vector3 prevPoint, Vector3 point, bool weldCorners, bool last = false, bool alias = true)
    {
        _vertices = new List<Vector3>();
        _uvs = new List<Vector2>();
        _tris = new List<int>();
        _colours = new List<Color>();

        Vector3 normal = Vector3.Cross(prevPoint, point);
        normal.Normalize();

        AddTris(alias);

        // Vertices lie at z = 0; the child's transform supplies the depth.
        point.z = 0;
        prevPoint.z = 0;

        // Each pair is ordered point then prevPoint, so triangles (0,1,2) and (1,3,2) span the
        // edge; the alias quads sit on either side, between width/1.5 and width/1.25.
        if (alias)
        {
            _vertices.Add(point - normal * (width / 1.25f)); 
            _vertices.Add(prevPoint - normal * (width / 1.25f)); 
            _vertices.Add(point - normal * (width / 1.5f)); 
            _vertices.Add(prevPoint - normal * (width / 1.5f));
        }
        
        _vertices.Add(point - normal * (width / 1.5f)); 
        _vertices.Add(prevPoint - normal * (width / 1.5f)); 
        _vertices.Add(point + normal * (width / 1.5f)); 
        _vertices.Add(prevPoint + normal * (width / 1.5f));
        
        if (alias)
        {
            _vertices.Add(point + normal * (width / 1.25f));
            _vertices.Add(prevPoint + normal * (width / 1.25f));
            _vertices.Add(point + normal * (width / 1.5f));
            _vertices.Add(prevPoint + normal * (width / 1.5f));
        }

        AddUVS(alias);
        AddColor(alias);

        Mesh innerLineMesh = new Mesh();
        GameObject innerLine = new GameObject();
        MeshFilter innerLineFilter = innerLine.AddComponent<MeshFilter>();
        innerLineFilter.mesh = innerLineMesh;

        MeshRenderer innerLineMeshRenderer = innerLine.AddComponent<MeshRenderer>();
        innerLineMeshRenderer.material = material;

        // Of the two parent assignments only _innerLine remains; the stagger by _innerLineDepth is applied
        // after parenting, in _innerLine's space, wherever the body stands.
        innerLine.transform.parent = this.transform;
        innerLine.name = "_innerLine";
        innerLine.transform.parent = _innerLine.transform;
        innerLine.transform.localPosition = new Vector3(0, 0, _innerLineDepth);
        innerLine.transform.localRotation = Quaternion.identity;
        _innerLineDepth += 0.004f;

        // Vertices go in before triangles because Unity rejects triangle indices beyond the
        // current vertex count.
        innerLineMesh.vertices = _vertices.ToArray();
        innerLineMesh.uv = _uvs.ToArray();
        innerLineMesh.triangles = _tris.ToArray();
        innerLineMesh.colors = _colours.ToArray();
    }

    /// <summary>
    /// Re-applies local offsets and identity local rotations each frame so the layers follow the
    /// body while keeping their depth order: outline at 1999.5, second line and outer lines at 2000,
    /// glow at 2001, inner edges at -0.5. Setup must have run before the first Update.
    /// </summary>
    void Update()
    {
        if(_outline == null)
        {
            Debug.Log(transform.name);
        }
        _outline.transform.localPosition = new Vector3(0, 0, 1999.5f);
        _outline.transform.localRotation = Quaternion.identity;

        _line2.transform.localPosition = new Vector3(0, 0, 2000);
        _line2.transform.localRotation = Quaternion.identity;

        _innerLine.transform.localPosition = new Vector3(0, 0, -0.5f);
        _innerLine.transform.localRotation = Quaternion.identity;

        _glowTop.transform.localPosition = new Vector3(0, 0, 2001);
        _glowTop.transform.localRotation = Quaternion.identity;

        _glowBottom.transform.localPosition = new Vector3(0, 0, 2001);
        _glowBottom.transform.localRotation = Quaternion.identity;

        _outerLine1.transform.localPosition = new Vector3(0, 0, 2000);
        _outerLine1.transform.localRotation = Quaternion.identity;

        _outerLine2.transform.localPosition = new Vector3(0, 0, 2000);
        _outerLine2.transform.localRotation = Quaternion.identity;
    }
}
