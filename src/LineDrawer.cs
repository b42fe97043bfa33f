/*
 * Keeps the points of a drawn line and, on every added point, rebuilds six child meshes from the
 * same point list: two core halves, two outline halves and, unless the platform counts as slow,
 * two glow halves. Awake must run before AddPointToLine, since it creates the list, the meshes and
 * the child objects that show them. ClearLine empties the points and every mesh, so the next
 * stroke starts from nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class LineDrawer : MonoBehaviour
{
	public Material material;
	public Material gloawMaterial;
	public Color32 lineColor;

	/// <summary>
	/// Stroke points. The last entry is a moving tip that AddPointToLine overwrites until it has
	/// moved far enough.
	/// </summary>
	private List<Vector3> _points;
	private Mesh _lineMesh;
	private Mesh _lineMesh2;
	private Mesh _fadeMesh1;
	private Mesh _fadeMesh2;
	public float startDistance = 4f;

	private Vector3 _lastDir;
	private float _lineWidthCap;
	private GameObject _lastBuiltLine;

	private float glowWidth = 0.5f;
	public float lineWidth = 0.2f;

	private GameObject _line;
	private GameObject _line2;
	private GameObject _glowTop;
	private GameObject _glowBottom;
	private GameObject _outerLine1;
	private Mesh _outerLineMesh1;
	private GameObject _outerLine2;
	private Mesh _outerLineMesh2;


	// Use this for initialization
	void Awake ()
	{
		_points = new List<Vector3> ();
		_lineMesh = new Mesh ();
		_lineMesh2 = new Mesh ();

		_fadeMesh1 = new Mesh ();
		_fadeMesh2 = new Mesh ();

		_outerLineMesh1 = new Mesh();
		_outerLineMesh2 = new Mesh();


		
		_lineWidthCap = 0.5f;


		// Replaces any inspector value, so each half of the line is 0.25 wide.
		lineWidth = _lineWidthCap;

		// Each mesh is attached once here and later rebuilt in place, so the child objects never
		// need updating. The z values of 5, 10 and 2000 set the depth of the core, glow and
		// outline.
		_line = new GameObject ();
		_line.AddComponent<MeshFilter> ().mesh = _lineMesh;
		_line.AddComponent<MeshRenderer> ().material = material;
		_line.transform.position = new Vector3 (0f, 0f, 5f);
		_line.transform.parent = transform;
		_line.name = "LineMesh";

		_glowTop = new GameObject ();
		_glowTop.AddComponent<MeshFilter> ().mesh = _fadeMesh1;
		_glowTop.AddComponent<MeshRenderer> ().material = gloawMaterial;
		_glowTop.transform.position = new Vector3 (0f, 0f, 10f);
		_glowTop.transform.parent = transform;
		_glowTop.name = "glowMesh1";

		_glowBottom = new GameObject ();
		_glowBottom.AddComponent<MeshFilter> ().mesh = _fadeMesh2;
		_glowBottom.AddComponent<MeshRenderer> ().material = gloawMaterial;
		_glowBottom.transform.position = new Vector3 (0f, 0f, 10f);
		_glowBottom.transform.parent = transform;
		_glowBottom.name = "glowMesh2";

		_line2 = new GameObject ();
		_line2.AddComponent<MeshFilter> ().mesh = _lineMesh2;
		_line2.AddComponent<MeshRenderer> ().material = material;
		_line2.transform.position = new Vector3 (0f, 0f, 5f);
		_line2.transform.parent = transform;
		_line2.name = "lineMesh2";

		_outerLine1 = new GameObject ();
		_outerLine1.AddComponent<MeshFilter> ().mesh = _outerLineMesh1;
		_outerLine1.AddComponent<MeshRenderer> ().material = material;
		_outerLine1.transform.position = new Vector3 (0f, 0f, 2000f);
		_outerLine1.transform.parent = transform;
		_outerLine1.name = "outerLineMesh1";

		_outerLine2 = new GameObject ();
		_outerLine2.AddComponent<MeshFilter> ().mesh = _outerLineMesh2;
		_outerLine2.AddComponent<MeshRenderer> ().material = material;
		_outerLine2.transform.position = new Vector3 (0f, 0f, 2000f);
		_outerLine2.transform.parent = transform;
		_outerLine2.name = "outerLineMesh2";



	}
	
	public void AddPointToLine (Vector3 point)
	{

		// Distance is measured from the second-to-last point. With A(0,0) and tip (0.1,0), a new
		// point at (0.2,0) is within 0.3 of A and replaces the tip, while (0.4,0) is appended as a
		// new tip.
		if (_points.Count > 1) {
			float dx = Mathf.Abs (_points [_points.Count - 2].x - point.x);
			float dy = Mathf.Abs (_points [_points.Count - 2].y - point.y);



			if (dx > 0.3f || dy > 0.3f) {
				_points.Add (point);
			} else {
				_points [_points.Count - 1] = point;
			}
		} else {
			_points.Add (point);
		}


		
		// With lineWidth at 0.5, the core uses offsets 0 and 0.25, the outline -0.25 and about
		// 0.278, and the glow 0.25 and 0.5. Each pair is built twice, with the values swapped and
		// one flag flipped.
		Utils.BuildLineMesh (_points, lineColor, _lineMesh, 0, lineWidth / 2, false, false, false, false, true);
		Utils.BuildLineMesh (_points, lineColor, _lineMesh2, lineWidth / 2, 0, false, true, false, false, true);

		Utils.BuildLineMesh (_points, lineColor, _outerLineMesh1, -lineWidth / 2, lineWidth/2/0.9f, true, false, false, false, true);
		Utils.BuildLineMesh (_points, lineColor, _outerLineMesh2, lineWidth/2/0.9f, -lineWidth / 2, true, true, false, false, true);
		

		// On slow platforms the glow meshes are never filled and stay empty.
		if (!PlatformProxy.IsSlowPlatform ()) {
			Utils.BuildLineMesh (_points, lineColor, _fadeMesh1, lineWidth / 2, glowWidth, true, false, false, false, false);
			Utils.BuildLineMesh (_points, lineColor, _fadeMesh2, glowWidth, lineWidth / 2, true, true, false, false, false);
		}
	}

	public void ClearLine ()
	{
		_points.Clear ();
		_lineMesh.Clear ();
		_lineMesh2.Clear ();


		_fadeMesh1.Clear ();
		_fadeMesh2.Clear ();

		_outerLineMesh1.Clear ();
		_outerLineMesh2.Clear ();
	}


	
}
