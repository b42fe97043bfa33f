/*
 * Keeps a pool of 100 physics pebbles, shaped from ten random outlines and coloured between two
 * configured terrain colours. Queued position lists are worked through by one coroutine at a time,
 * which places the next pooled pebble at each position. Update retires pebbles that fall below
 * -25, and the engine's reset event shifts active pebbles left. _gravel and _rigidbodies are
 * filled in the same order, so one index addresses both.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class UndoAction
{
	public UnityEngine.Object [] objects;

	public UndoAction (params UnityEngine.Object [] objs)
	{
		objects = objs;
	}
}

[Serializable]
public class GravelAreaVO
{
	public Vector3 position;
	public float verticalDistance;
	public float horizontalDistance;
	public float segments;
}


public class GravelCreator : MonoBehaviour
{
	private Dictionary<int, List<Vector2>> _points;
	private List<GameObject> _gravel;
	private List<Rigidbody2D> _rigidbodies;

	private int _lastIndex;

	private Vector3 _position;

	private List<Vector2> _modifiedPoints;

	private ConfigVO _config;

	private Color _lightColor;
	private Color _darkColor;

	private GameEngine _gameEngine;

	/// <summary>
	/// Pending paths. The front entry is the one being dropped, and it is removed only when its
	/// coroutine ends.
	/// </summary>
	private List<List<Vector3>> _gravelQueue;
	private bool _running;

	private void Start ()
	{
		_gameEngine = GameObject.FindObjectOfType<GameEngine> ();
		_gameEngine.EventResetPositions += HandleEventResetPositions;
		if (_gravel == null) {
			BuildDefaultGravel ();
		}
	}

	void Update ()
	{
		for (int i = 0, length = _gravel.Count; i < length; i++) {
			var go = _gravel [i];
			var goTransform = go.transform;
			if (go.activeSelf) {
				if (goTransform.position.y < -25f) {
					go.SetActive (false);
				}
			}
		}
	}

	/// <summary>
	/// Moves only active pebbles. A val of 50 takes one at x 60 to x 10.
	/// </summary>
	private void HandleEventResetPositions (float val)
	{
		for (int i = 0, length = _gravel.Count; i < length; i++) {
			var go = _gravel [i];
			if (!go.activeSelf) {
				continue;
			}
			var goTransform = go.transform;
			if (go != null) {
				Vector3 position = goTransform.position;
				position.x -= val;
				goTransform.position = position;
			}
		}
	}

	public void CreateGravel (Vector3 pos)
	{
		if (_gravel == null) {
			BuildDefaultGravel ();
		}

		_position = pos;

		BuildMesh ();

	}

	public void CreateGravel (List<Vector3> pos)
	{
		if (_gravel == null) {
			BuildDefaultGravel ();
		}


		if (_gravelQueue == null) {
			_gravelQueue = new List<List<Vector3>> ();
		}

		_gravelQueue.Add (pos);


		ProcessQueue ();
	}

	private void ProcessQueue ()
	{
		if (!_running && _gravelQueue.Count > 0) {
			_running = true;
			StartCoroutine (CreateGravelCoroutine (_gravelQueue [0]));
		}
	}

	private IEnumerator CreateGravelCoroutine (List<Vector3> pos)
	{


		var count = pos.Count;

		for (var i = 0; i != count; i++) {

			_position = pos [i];
			_position.z = 0f;
			MoveGravel ();
			// Three waits per point space the drops out, so a ten-point path takes thirty physics
			// steps.
			yield return new WaitForFixedUpdate ();
			yield return new WaitForFixedUpdate ();
			yield return new WaitForFixedUpdate ();

		}
		
		_running = false;
		// Removes the path just finished, which is always the front one, then starts the next one
		// if any remain.
		_gravelQueue.RemoveAt (0);

		ProcessQueue ();

	}

	public void Reset ()
	{

		for (int i = 0, length = 100; i < length; i++) {
			if (_gravel [i] != null) {
				_gravel [i].SetActive (false);
			}
		}
	}

	private void BuildDefaultGravel ()
	{
		_points = new Dictionary<int, List<Vector2>> ();
		_gravel = new List<GameObject> ();
		_rigidbodies = new List<Rigidbody2D> ();
		CreateGravelPoints ();


		_config = CMSProxy.Instance.GetConfigVO ();
		_darkColor = Utils.HexToColor (_config.terrainDarkColour);
		_lightColor = Utils.HexToColor (_config.terrainLightColour);

		// Pebbles are first built far to the side at x -1000. BuildShape leaves each one inactive
		// until MoveGravel places it.
		for (int i = 0, length = 100; i < length; i++) {
			CreateGravel (new Vector3 (-1000f, 0f, 0f));
		}
	}

	private void CreateGravelPoints ()
	{

		for (int i = 0, length = 10; i < length; i++) {
			var points = new List<Vector2> ();
			// Integer Range excludes its maximum, so each outline has 4 to 10 vertices, each at a
			// radius of 0.25 to 0.5.
			var numPoints = UnityEngine.Random.Range (4, 11);
			var radius = 0.25f;

			for (int j = 0, l = numPoints; j < l; j++) {

				// The step is integer-divided: with 7 vertices it is 51 degrees, so the last
				// vertex sits at 306. Sin for x and cos for y start at the top and go clockwise.
				var angle = (360 / l) * j;
				var r = radius + UnityEngine.Random.Range (0f, radius);
				var point = new Vector2 ((transform.position.x + (r * Mathf.Sin (angle * Mathf.Deg2Rad))), (transform.position.y + (r * Mathf.Cos (angle * Mathf.Deg2Rad))));

				points.Add (point);
			}
			_points.Add (i, points);
		}
	}

	

	private void BuildMesh ()
	{
		
		// The chosen outline is kept in _modifiedPoints because BuildShape reads it to make the
		// collider match the mesh.
		_modifiedPoints = _points [UnityEngine.Random.Range (0, _points.Count)];
		MeshBuilder.Instance.BuildMesh2D (_modifiedPoints, BuildShape, Color.Lerp (_lightColor, _darkColor, UnityEngine.Random.Range (0f, 1f)), false, false);
	}

	private void MoveGravel ()
	{
		SetPositionOfObject (_gravel [_lastIndex], _rigidbodies [_lastIndex]);
		_gravel [_lastIndex].SetActive (true);

		_lastIndex++;
		// Wraps after 100, so once every pebble is in use, the oldest one is moved.
		if (_lastIndex >= 100) {
			_lastIndex = 0;
		}
	}

	private void BuildShape (Shape shape)
	{
		var go = shape.BuiltGameObject;
		go.AddComponent<PolygonCollider2D> ().points = _modifiedPoints.ToArray ();
		var rb = go.AddComponent<Rigidbody2D> ();
		rb.mass = 0.1f;
		go.transform.parent = transform;
		_gravel.Add (go);

		Rigidbody2D rigidbody2D = go.GetComponent<Rigidbody2D> ();

		rigidbody2D.interpolation = RigidbodyInterpolation2D.Extrapolate;
		rigidbody2D.sleepMode = RigidbodySleepMode2D.StartAsleep;

		_rigidbodies.Add (rigidbody2D);

		SetNewVertexColors (go);

		SetPositionOfObject (go, rigidbody2D);

		go.SetActive (false);
	}

	private void SetNewVertexColors (GameObject obj)
	{
		var mesh = obj.GetComponent <MeshFilter> ().mesh;

		// Gives every triangle corner its own vertex, so each triangle can take one flat colour; a
		// mesh with 6 triangles ends up with 18 vertices.
		var newVertices = new Vector3 [mesh.triangles.Length];
		var newUvs = new Vector2 [mesh.triangles.Length];
		var newNormals = new Vector3 [mesh.triangles.Length];
		var newTriangles = new int [mesh.triangles.Length];
		var count = mesh.triangles.Length;
		for (var i = 0; i < count; i++) {

			newVertices [i] = mesh.vertices [mesh.triangles [i]];
			newUvs [i] = mesh.uv [mesh.triangles [i]];
			newNormals [i] = mesh.normals [mesh.triangles [i]];
			newTriangles [i] = i;
		}
		mesh.vertices = newVertices;
		mesh.uv = newUvs;
		mesh.triangles = newTriangles;
		mesh.normals = newNormals;


		var randomColor = _lightColor;
		var newColors = new List<Color> ();

		count = mesh.vertices.Length;
		for (var i = 0; i < count; i++) {
			// A new colour, at most halfway toward the dark colour, is picked at every third
			// vertex, which is where each triangle starts.
			if (i % 3 == 0) {
				randomColor = Color.Lerp (_lightColor, _darkColor, UnityEngine.Random.Range (0f, 0.5f));
			}
			newColors.Add (randomColor);
		}

		mesh.colors = newColors.ToArray ();
	}

	private void SetPositionOfObject (GameObject go, Rigidbody2D rb)
	{
		// Clears motion left over from the pebble's last use before moving it. It is then put to
		// sleep, so it rests there until something wakes it.
		rb.velocity = Vector2.zero;
		rb.angularVelocity = 0f;
		go.transform.position = _position;
		rb.Sleep ();
	}


}
