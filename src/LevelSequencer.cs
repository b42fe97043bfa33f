/*
 * Streams an endless 2D track built from level chunk assets loaded from Resources/LevelFiles.
 * Chunk indices come from a seeded System.Random, skipping a repeat of the last one, and the mesh
 * builder returns each built shape to a callback. The callback adds a polygon collider, unwraps
 * the mesh for per-vertex colours, places the piece right after the last one and spawns its
 * gravel. At startup the last two chunks go behind the origin and two new chunks go ahead. Update
 * adds a segment whenever the newest one nears the origin, trims the oldest, and in single-player
 * hides pieces far off screen.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Object = UnityEngine.Object;

public class LevelSequencer : MonoBehaviour
{
		public Material material;

		private MeshBuilder _meshBuilder;
		private GravelCreator _gravelCreator;
		private LevelChunkVO[] _chunks;
		/// <summary>
		/// Queue of chosen chunk indices that are waiting for their build callback. The callback
		/// reads index 0, so shapes must come back in request order.
		/// </summary>
		private List<int> _currentLevel;
		private int _lastLevel;
		/// <summary>
		/// Transform of the newest forward segment; the next segment is placed at its right edge.
		/// </summary>
		private Transform _lastTrackSegmentPosition;
		private List<GameObject> _trackSegments;
		private System.Random _random;
		private int _tracksCreated;
		private GameEngine _gameEngine;

		private List<Vector3> _gravelPositions;
		/// <summary>
		/// Set in OnDestroy so that shapes arriving later are destroyed instead of added to the
		/// track.
		/// </summary>
		private bool _destroying;
		
		void Awake ()
		{
				_meshBuilder = Object.FindObjectOfType<MeshBuilder> ();
				_gravelCreator = Object.FindObjectOfType<GravelCreator> ();
				_gameEngine = Object.FindObjectOfType<GameEngine> ();
				_gameEngine.EventResetPositions += HandleEventResetPositions;
				
				_currentLevel = new List<int> ();
				_chunks = Resources.LoadAll<LevelChunkVO> ("LevelFiles");
				Resources.UnloadUnusedAssets ();

				foreach (Transform child in transform) {
						// Any placeholder children under this object are removed before building.
						Object.Destroy (child.gameObject);
				}

				_trackSegments = new List<GameObject> ();
				CreateRandomSeed ();

				_tracksCreated = 0;
				BuildPreviousTrackSegment ();
				BuildNextTrackSegment ();
				BuildNextTrackSegment ();
		}

		void OnDestroy ()
		{
				_gameEngine.EventResetPositions -= HandleEventResetPositions;
				_gravelCreator.Reset ();
				_destroying = true;
		}
	
		void HandleEventResetPositions (float val)
		{
				for (int i = 0, len = _trackSegments.Count; i < len; i++) {
						Vector3 pos = _trackSegments [i].transform.position;
						pos.x -= val;
						_trackSegments [i].transform.position = pos;
				}
		}
	
		void CreateRandomSeed ()
		{
				string seedWord = "SPATIALLY AWARE OTTERS";
				int hash = seedWord.GetHashCode ();
				// System.Random built with the same seed gives the same sequence of chunk choices.
				_random = new System.Random (hash);
		}
	
		void Update ()
		{
				if (_lastTrackSegmentPosition != null) {
						// A new segment is requested when the newest segment's x drops below 50.
						// Its list entry is added in the build callback.
						if (_lastTrackSegmentPosition.position.x < 50) {
								BuildNextTrackSegment ();
								// At most 5 segments are kept in single-player and 10 otherwise;
								// the oldest, at index 0, is removed first.
								if (_trackSegments.Count > (PlatformProxy.IsMode(Mode.SinglePlayer) ? 5 : 10)) {
										Destroy (_trackSegments [0]);
										_trackSegments.RemoveAt (0);
										GC.Collect ();
								}
						}
				}
		
				if (PlatformProxy.IsMode (Mode.SinglePlayer)) {
						foreach (GameObject go in _trackSegments) {
								// Only segments whose origin x is between -100 and 100 are drawn.
								if (go.transform.position.x > -100 && go.transform.position.x < 100) {
										go.renderer.enabled = true;
								} else {
										go.renderer.enabled = false;
								}
						}
				}
		}

		private void BuildNextTrackSegment ()
		{
				int nextLevel = _random.Next (0, _chunks.Length);
				// Rerolls to avoid the same chunk twice in a row; the length check stops an
				// endless loop when only one chunk exists.
				while (nextLevel == _lastLevel && _chunks.Length > 1) {
						nextLevel = _random.Next (0, _chunks.Length);
				}

				_currentLevel.Add (nextLevel);
				_lastLevel = nextLevel;
		
		
				LevelChunkVO chunk = _chunks [nextLevel];
				_meshBuilder.BuildMesh2D (chunk.PointData, ContinueBuildingSegment, Color.grey, false, true);
		}

		private void ContinueBuildingSegment (Shape shape)
		{
				if (_destroying) {
						Destroy(shape.BuiltGameObject);
						return;
				}
			
				LevelChunkVO chunk = _chunks [_currentLevel [0]];
				GameObject streamer = shape.BuiltGameObject;
				streamer.name = chunk.LevelName;
				streamer.transform.parent = transform;
				PolygonCollider2D c = streamer.AddComponent<PolygonCollider2D>();
				c.points = shape.Points;

				SetNewVertexColors (streamer, _currentLevel [0]);
				_currentLevel.RemoveAt (0);
		
				streamer.collider2D.sharedMaterial = chunk.PhysicsMaterial;
		
				if (_lastTrackSegmentPosition != null) {
						// Places the segment at the previous one's position plus its rendered
						// width. For example, a previous segment at x 20 with width 60 puts the
						// new one at x 80.
						Vector3 newpos = _lastTrackSegmentPosition.position + Vector3.right * (_lastTrackSegmentPosition.renderer.bounds.size.x);
						streamer.transform.position = newpos;
						_lastTrackSegmentPosition = streamer.transform;
				} else {
						_lastTrackSegmentPosition = streamer.transform;
						// The first forward segment starts at the origin.
						streamer.transform.position = Vector3.zero;
				}

				_trackSegments.Add (streamer);
		
				CreateGravelForChunk (chunk, streamer.transform);
				_tracksCreated++;
		}
	
		private void CreateGravelForChunk (LevelChunkVO chunk, Transform obj)
		{
				foreach (GravelAreaVO gravelArea in chunk.GravelAreas) {
						List<Vector3> gravelPositions = new List<Vector3> ();
						float hPos = -gravelArea.horizontalDistance;
						// One column is made per 0.2 units of horizontal distance, with integer
						// truncation. For example, horizontalDistance 1.5 gives (int)15 / 2 = 7
						// columns, and verticalDistance 0.4 gives 4 rows.
						for (int i = 0, len = (int)(gravelArea.horizontalDistance * 10) / 2; i < len; i++) {
								float vPos = -gravelArea.verticalDistance;
								for (int j = 0, jen = (int)(gravelArea.verticalDistance * 10); j < jen; j++) {
										Vector3 pos = new Vector3 (gravelArea.position.x + hPos, gravelArea.position.y + vPos, 0);
										pos.x += obj.position.x;
										gravelPositions.Add (pos);
										// Points step by segments * 3 in both directions, starting
										// at minus the distance from the area position.
										vPos += gravelArea.segments * 3;
								}
								hPos += gravelArea.segments * 3;
						}
						// Gravel positions are sent to the creator once per gravel area.
						_gravelCreator.CreateGravel (gravelPositions);
				}
		}
	
		private void SetNewVertexColors (GameObject obj, int chunkIndex)
		{
				Mesh mesh = obj.GetComponent<MeshFilter> ().mesh;

				obj.GetComponent<MeshRenderer>().sharedMaterial = material;

				// Expands the indexed mesh so each triangle corner has its own vertex, which lets
				// colours differ per triangle without sharing.
				Vector3[] newVerts = new Vector3[mesh.triangles.Length];
				Vector2[] newUVs = new Vector2[mesh.triangles.Length];
				Vector3[] newNormals = new Vector3[mesh.triangles.Length];
				int[] newTriangles = new int[mesh.triangles.Length];
		
				for (int i = 0, l = mesh.triangles.Length; i < l; i++) {
						newVerts [i] = mesh.vertices [mesh.triangles [i]];
						newUVs [i] = mesh.uv [mesh.triangles [i]];
						newNormals [i] = mesh.normals [mesh.triangles [i]];
						newTriangles [i] = i;
				}
		
				mesh.vertices = newVerts;
				mesh.uv = newUVs;
				mesh.triangles = newTriangles;
				mesh.normals = newNormals;
		
				// Unity needs one colour per vertex, so LevelColor must hold mesh.triangles.Length
				// entries after the expansion.
				mesh.colors = _chunks [chunkIndex].LevelColor;
		}

		private void BuildPreviousTrackSegment ()
		{
				// Builds up to two chunks from the end of the array, for the track behind the
				// start.
				for (int i = 0, l = Mathf.Min (2, _chunks.Length); i < l; i++) {
						LevelChunkVO chunk = _chunks [_chunks.Length - (i + 1)];
						_meshBuilder.BuildMesh2D (chunk.PointData, ContinueBuildingPreviousSegment, Color.grey, false, false);
				}
		}
	
		/// <summary>
		/// Counts callbacks for earlier segments. It chooses the chunk from the end of the array
		/// and sets how far left each piece goes.
		/// </summary>
		private int _count;

		private void ContinueBuildingPreviousSegment (Shape shape)
		{
				LevelChunkVO chunk = _chunks [_chunks.Length - (_count + 1)];
				GameObject streamer = shape.BuiltGameObject;
				if (_destroying) {
						Destroy(streamer);
						return;
				}
			
				streamer.name = chunk.LevelName;
				streamer.transform.parent = transform;

				PolygonCollider2D c = streamer.AddComponent<PolygonCollider2D>();
				c.points = shape.Points;
				streamer.collider2D.sharedMaterial = chunk.PhysicsMaterial;
				SetNewVertexColors (streamer, _chunks.Length - (_count + 1));
		
				// Puts each piece a whole width further left, at -width * (_count + 1). A width of
				// 40 gives x -40 and then -80. Inserting at index 0 keeps the list sorted by x,
				// with the oldest first.
				streamer.transform.position = new Vector3 (-streamer.renderer.bounds.extents.x * 2 * (_count + 1), 0, 0);
				_trackSegments.Insert(0, streamer);
				
				_count ++;
		}
}
