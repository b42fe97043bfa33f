/*
 * Samples this object's position every frame into a rolling list of at most 20 world points and
 * rebuilds three meshes from it: a core line and two outer meshes with different width arguments.
 * The outer meshes are children of the core line object. Each frame that object moves to this
 * object's negated local position. Clear empties the points and all three meshes.
 */
using System.Collections.Generic;
using UnityEngine;

public class Trail : MonoBehaviour
{
	public Material Material;
	public Color LineColor;
	public float LineWidth = .2f;

	/// <summary>
	/// Oldest point first, in main-camera world space.
	/// </summary>
	private List<Vector3> _points;
	private Mesh _lineMesh;
	private GameObject _line;
	private Camera _meshCamera;
	/// <summary>
	/// Cycles 0, 1, 2 while the trail is nearly still.
	/// </summary>
	private int _frameCount;
	
	private GameObject _outerLine1;
	private Mesh _outerLineMesh1;
	
	private GameObject _outerLine2;
	private Mesh _outerLineMesh2;
	
	private void Awake()
	{
		_points = new List<Vector3>();
		_lineMesh = new Mesh();
		_outerLineMesh1 = new Mesh();
		_outerLineMesh2 = new Mesh();
		
		// Material is copied into each renderer once, so later changes to the field do not reach
		// these meshes.
		_line = new GameObject();
		_line.AddComponent<MeshFilter>().mesh = _lineMesh;
		_line.AddComponent<MeshRenderer>().material = Material;
		_line.transform.position = new Vector3(0, 0, 5);
		_line.transform.parent = transform;
		_line.name = "LineMesh";
		
		_outerLine1 = new GameObject();
		_outerLine1.AddComponent<MeshFilter>().mesh = _outerLineMesh1;
		_outerLine1.AddComponent<MeshRenderer>().material = Material;
		_outerLine1.transform.position = new Vector3(0, 0, 2000);
		_outerLine1.transform.parent = _line.transform;
		_outerLine1.name = "outerLineMesh1";
		
		_outerLine2 = new GameObject();
		_outerLine2.AddComponent<MeshFilter>().mesh = _outerLineMesh2;
		_outerLine2.AddComponent<MeshRenderer>().material = Material;
		_outerLine2.transform.position = new Vector3(0, 0, 2000);
		_outerLine2.transform.parent = _line.transform;
		_outerLine2.name = "outerLineMesh2";
		
		// GameObject.Find returns null if no object is named MeshCamera, so this line would then
		// throw.
		_meshCamera = GameObject.Find("MeshCamera").camera;
	}
	
	private void Update()
	{
		Vector3 newPos = _meshCamera.WorldToScreenPoint(transform.localPosition);
		// A screen z of 0 maps to zero distance from the main camera.
		newPos.z = 0;
		newPos = Camera.main.ScreenToWorldPoint(newPos);

		if (_points.Count > 1)
		{
			// Comparing with the second-to-last point means the last point is overwritten until it
			// is more than 0.3 away. For example, with the earlier point at x=1.0, a position of
			// 1.25 replaces the last point, but 1.35 adds a new one.
			float diffX = Mathf.Abs((_points[_points.Count - 2]).x - newPos.x);				//rough way to determine how close points are on x and y axes
			float diffY = Mathf.Abs((_points[_points.Count - 2]).y - newPos.y);
			//if the position of the new point is sufficiently different, make a new point, otherwise
			//update last known point
			if (diffX > .3f || diffY > .3f)
				_points.Add(newPos);
			else
				_points[_points.Count - 1] = newPos;

			//if the most recent new point and it's prior are close enough, remove the oldest point and 
			//pause frameCounting(in case the trail hasn't really moved)
			if (diffX < .01f && diffY < .01f)
			{
				// Removing only when the counter is 0 drops one old point every three still
				// frames.
				if (_frameCount == 0)
					_points.RemoveAt(0);

				_frameCount += 1;
				if (_frameCount > 2)
					_frameCount = 0;
			}
		}
		else
			_points.Add(newPos);

		// Keeps at most 20 points, so older ones fall off the tail.
		if (_points.Count > 20)
			_points.RemoveAt(0);
		
		Utils.BuildLineMesh(_points, LineColor, _lineMesh, LineWidth / 2, LineWidth / 2, false,false,false,true,false);
		// With LineWidth 0.2, the arguments are -0.1 and about 0.111.
		Utils.BuildLineMesh(_points, LineColor, _outerLineMesh1, -(LineWidth / 2), LineWidth / 2 / .9f, true, false, false, true,true);
		Utils.BuildLineMesh(_points, LineColor, _outerLineMesh2, LineWidth / 2 / .9f, -(LineWidth / 2), true, true, false, true,true);
		Vector3 newLocalPos = -(transform.localPosition);
		// This overrides the z of 5 set in Awake.
		newLocalPos.z = 10;
		_line.transform.localPosition = newLocalPos;
	}
	
	public void Clear()
	{
		_points.Clear();
		// Clearing the meshes hides the trail now instead of at the next rebuild.
		_lineMesh.Clear();
		_outerLineMesh1.Clear();
		_outerLineMesh2.Clear();
	}
}
