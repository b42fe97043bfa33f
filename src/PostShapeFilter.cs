//This script is used to filter what kind of shape is allowed to be spawned as a car. The Player shape will be compared against
//the engine of the car.
//It uses raycasts to check whether the engine box is covered by the shape, and checks that all points lie inside the bounds.

using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Accepts a player shape only if its collider covers eight sample points on the engine box and
/// every point lies inside the drawing area; a failed check throws InvalidOperationException out of
/// Filter, so the callback runs only for accepted shapes.
/// </summary>
public class PostShapeFilter : MonoBehaviour {

	public Camera meshCamera;
	/// <summary>
	/// Full width and height of the allowed area, centred on (0, 0) in UI-camera world space, with
	/// 0.1 extra allowed on each side.
	/// </summary>
	public Vector2 ClampedLineBounds;
	private Action<List<Vector2>> _completeCallback;
	/// <summary>
	/// Static, so shared by every instance; each Filter call replaces it with a copy of the shape's
	/// points, and that copy is what the callback receives.
	/// </summary>
	static List<Vector2> _points;
	private GameObject _testObject;
	private int _firstRemovedIndex;
	private List<Vector2> _cornerPoints;
	private Transform _engine;
	private Color _color;

	/// <summary>
	/// Runs synchronously: when it returns, the callback has either been called or an exception has
	/// been thrown. The engine transform must carry a BoxCollider2D.
	/// </summary>
	public void Filter (Shape shape, Color color, Action<List<Vector2>> callback, Transform engine)
	{
		_completeCallback = callback;
		_color = color;
		_points = new List<Vector2>(shape.Points);
		_cornerPoints = new List<Vector2>();
		_testObject = shape.BuiltGameObject;
		_engine = engine;

		FinishedBuildingShape(shape);
	}

	private void FinishedBuildingShape (Shape shape)
	{
		Destroy (_testObject);
		_testObject = shape.BuiltGameObject;
		// The raycasts in CheckCorners must hit this collider, so it has to exist before that
		// check runs.
		_testObject.AddComponent<PolygonCollider2D>().points = shape.Points;

		CheckCorners(1);

		// Reached only if CheckCorners did not throw.
		CheckAllPointsInsideBounds(shape);

		Destroy(_testObject);
		_completeCallback(_points);
	}

	/// <summary>
	/// Samples the four corners and four edge midpoints of the engine box; a sample with no hit, or
	/// a hit on any collider other than the shape's, counts as uncovered, and one uncovered sample
	/// is enough to reject the shape.
	/// </summary>
	private void CheckCorners (int tolerance)
	{
		//項目ごとに調整するコーナーのエンジン部のバリデーション領域
		float minHoriz = CMSProxy.Instance.GetConfigVO().defaultMinimumSizeOfCarHoriz;
		float minVert = CMSProxy.Instance.GetConfigVO().defaultMinimumSizeOfCarVert;

		int corners = 0;

		//エンジン部のバリデーション領域を抽出。
		BoxCollider2D collider = _engine.GetComponent<BoxCollider2D>();
		// Example: engine at (2, 1) with collider size (4, 2) gives half-extents (2, 1), so TL is
		// (0, 2), BR is (4, 0) and ML is (0, 1).
		minHoriz = collider.size.x/2;
		minVert = collider.size.y/2;

		//それぞれのバリデーション領域のi点を作る。
		Vector2 TL = new Vector2(_engine.position.x-minHoriz, _engine.position.y+minVert);
		Vector2 TM = new Vector2(_engine.position.x, _engine.position.y+minVert);
		Vector2 TR = new Vector2(_engine.position.x+minHoriz, _engine.position.y+minVert);
		Vector2 MR = new Vector2(_engine.position.x+minHoriz, _engine.position.y);
		Vector2 BR = new Vector2(_engine.position.x+minHoriz, _engine.position.y-minVert);
		Vector2 BM = new Vector2(_engine.position.x, _engine.position.y-minVert);
		Vector2 BL = new Vector2(_engine.position.x-minHoriz, _engine.position.y-minVert);
		Vector2 ML = new Vector2(_engine.position.x-minHoriz, _engine.position.y);

		//左上
		RaycastHit2D hit = Physics2D.Raycast(TL, Vector3.forward);
		if (hit.collider == null || hit.collider.gameObject != _testObject) {
			_cornerPoints.Add(TL);
			corners++;
		}
		//上
		hit = Physics2D.Raycast(TM, Vector3.forward);
		if (hit.collider == null || hit.collider.gameObject != _testObject) {
			_cornerPoints.Add(TM);
			corners++;
		}
		//右上
		hit = Physics2D.Raycast(TR, Vector3.forward);
		if (hit.collider == null || hit.collider.gameObject != _testObject) {
			_cornerPoints.Add(TR);
			corners++;
		}
		//右
		hit = Physics2D.Raycast(MR, Vector3.forward);
		if (hit.collider == null || hit.collider.gameObject != _testObject) {
			_cornerPoints.Add(MR);
			corners++;
		}
		//左下
		hit = Physics2D.Raycast(BL, Vector3.forward);
		if (hit.collider == null || hit.collider.gameObject != _testObject) {
			_cornerPoints.Add(BL);
			corners++;
		}
		//下
		hit = Physics2D.Raycast(BM, Vector3.forward);
		if (hit.collider == null || hit.collider.gameObject != _testObject) {
			_cornerPoints.Add(BM);
			corners++;
		}
		//右下
		hit = Physics2D.Raycast(BR, Vector3.forward);
		if (hit.collider == null || hit.collider.gameObject != _testObject) {
			_cornerPoints.Add(BR);
			corners++;
		}
		//左
		hit = Physics2D.Raycast(ML, Vector3.forward);
		if (hit.collider == null || hit.collider.gameObject != _testObject) {
			_cornerPoints.Add(ML);
			corners++;
		}
		// The throw skips the bounds check and the callback.
		if (corners > 0) {
			Destroy(_testObject);
			throw new InvalidOperationException("Constructed points were invalid.");
		}
	}

	/// <summary>
	/// Maps each point from world to screen through the main camera, then from screen to world
	/// through the UI camera, so it is compared in the space where ClampedLineBounds is centred.
	/// </summary>
	private void CheckAllPointsInsideBounds (Shape shape)
	{
		foreach (Vector2 p in shape.Points) {
			Camera uiCamera = GameObject.Find ("UICamera").camera;
			Vector2 colViewPos = Camera.main.WorldToScreenPoint (p);
			colViewPos = uiCamera.ScreenToWorldPoint (colViewPos);
						
			// Example: with ClampedLineBounds (10, 6), x must lie within -5.1 to 5.1 and y within
			// -3.1 to 3.1; a single point outside rejects the whole shape.
			if (colViewPos.x < -ClampedLineBounds.x/2-0.1f || colViewPos.x > ClampedLineBounds.x/2+0.1f || colViewPos.y < -ClampedLineBounds.y/2-0.1f || colViewPos.y > ClampedLineBounds.y/2+0.1f) {
				Destroy(_testObject);
				throw new InvalidOperationException("Constructed points were invalid.");
			}
		}
	}
	
	private void CheckAndAddPoints(Vector2 point, Vector2 point2, List<Vector2> list)
	{
		if (_cornerPoints.Contains(point) && !_points.Contains(point)) {
			list.Add(point);
		}
		if (_cornerPoints.Contains(point2) && !_points.Contains(point2)) {
			list.Add(point2);
		}
	}

	private void CheckCollisionWithEngine(bool reverse = false)
	{
		//項目ごとに調整するクラッシュ領域。
		float minHoriz = CMSProxy.Instance.GetConfigVO().defaultMinimumSizeOfCarHoriz;
		float minVert = CMSProxy.Instance.GetConfigVO().defaultMinimumSizeOfCarVert;

		//それぞれのバリデーション領域のi点を作る。
		Vector2 TL = new Vector2(-minHoriz, minVert);
		Vector2 TR = new Vector2(minHoriz, minVert);
		Vector2 BR = new Vector2(minHoriz, -minVert);
		Vector2 BL = new Vector2(-minHoriz, -minVert);

		int tmpPointCnt = _points.Count;
		for (int i = 0; i != tmpPointCnt; i++) {
			// 存在チェック
			if (PointInsideLine(TL, TR, _points[i])
				&& PointInsideLine(TR, BR, _points[i])
				&& PointInsideLine(BR, BL, _points[i])
				&& PointInsideLine(BL, TL, _points[i])) {

				Vector2 A = NearestPointStrict(TL, TR, _points[i]);
				Vector2 B = NearestPointStrict(TR, BR, _points[i]);
				Vector2 C = NearestPointStrict(BR, BL, _points[i]);
				Vector2 D = NearestPointStrict(BL, TL, _points[i]);

				List<float> distanceOrder = new List<float>();
				float distanceOrderA = Vector2.Distance(A, _points[i]);
				float distanceOrderB = Vector2.Distance(B, _points[i]);
				float distanceOrderC = Vector2.Distance(C, _points[i]);
				float distanceOrderD = Vector2.Distance(D, _points[i]);
				distanceOrder.Add(distanceOrderA);
				distanceOrder.Add(distanceOrderB);
				distanceOrder.Add(distanceOrderC);
				distanceOrder.Add(distanceOrderD);
				distanceOrder.Sort();

				if (distanceOrder[0] == distanceOrderA) {
					_points[i] = A;
				}
				else if (distanceOrder[0] == distanceOrderB) {
					_points[i] = B;
				}
				else if (distanceOrder[0] == distanceOrderC) {
					_points[i] = C;
				}
				else if (distanceOrder[0] == distanceOrderD) {
					_points[i] = D;
				}

			}
		}
		MeshBuilder.Instance.BuildMesh2D(_points, FinishedBuildingShape, _color, false, false);
	}

	/// <summary>
	/// True when d's projection onto the line through a and b falls between them: a negative dot
	/// product measured from a means before the start, a positive one measured from b means past
	/// the end.
	/// </summary>
	private bool PointInsideLine(Vector2 a,Vector2 b,Vector2 d) {
		Vector2 c;
		c.x = b.x - a.x;
		c.y = b.y - a.y;
		
		// point to beginPoint check
		if((d.x - a.x) * c.x + (d.y - a.y) * c.y < 0)return false;
		
		// point to endPoint check
		if((d.x - b.x) * c.x + (d.y - b.y) * c.y > 0)return false;
		
		return true;
	}

	/// <summary>
	/// Projects point onto the unit direction and clamps that distance to the segment length; from
	/// (0,0) to (4,0), point (6,3) projects to 6, clamps to 4 and gives (4,0).
	/// </summary>
	public Vector3 NearestPointStrict(Vector3 lineStart, Vector3 lineEnd, Vector3 point) {
		Vector3 lineDirection = lineEnd - lineStart;
		Vector3 normalizedLineDirection = Vector3.Normalize(lineDirection);
		float closestPoint = Vector3.Dot(point - lineStart, normalizedLineDirection) / Vector3.Dot(normalizedLineDirection, normalizedLineDirection);
		return lineStart + Mathf.Clamp (closestPoint, 0.0f, Vector3.Magnitude (lineDirection)) * normalizedLineDirection;
	}

}
