/*
 * Draws and animates the wheel: reshapes its mesh, polygon collider and Shape to a radius, tints
 * the mesh, and runs HOTween animations for a hub icon, a drag icon and four resize arrows.
 * DragWheel drives it; it reports deletion, connection, scaling and dragging through events. Three
 * radii cooperate: _radius is the current size, _cachedRadius the size to restore after shrinking,
 * and animatableRadius the field HOTween tweens, rebuilding the mesh on each update. Awake must
 * run first, since it fetches the mesh, collider, Shape and config everything else uses.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Holoville.HOTween;

public class DragWheelDisplay : MonoBehaviour
{
	public Camera inputCamera;
	public Camera UICamera;
	public float animatableRadius;
	bool _connected;
	Mesh _mesh;
	DrawingModel _model;
	int _touchCount;
	WheelStates _currentState;
	float _distance;
	PolygonCollider2D _polyCollider;
	Shape _shape;
	ConfigVO _config;
	float _radius;
	GameEngine _gameEngine;
	Color _wheelColor;
	Color _iconColor;
	GameObject _icon;
	GameObject _dragIcon;
	/// <summary>
	/// Size that SetWheelAsActiveWheel grows back to; Shrink stores the pre-shrink radius here.
	/// </summary>
	float _cachedRadius;
	/// <summary>
	/// Set by Reset and cleared on activation; while set, MoveWheelToDeletion does nothing.
	/// </summary>
	bool _reset;
	bool _firstConnected;

	public float Radius { get { return _radius; } }

	public bool Connected { get { return _connected; } }

	public delegate void DragWheelDisplayEvent();
	public event DragWheelDisplayEvent EventWheelDeleted;
	public event DragWheelDisplayEvent EventWheelConnected;
	public event DragWheelDisplayEvent EventWheelScaled;
	public event DragWheelDisplayEvent EventWheelDragged;

	List<Sequence> _scaleIconSequences;
	List<GameObject> _scaleImages;

	void Awake()
	{
		_config = CMSProxy.Instance.GetConfigVO();
		_mesh = GetComponent<MeshFilter>().mesh;
		_polyCollider = GetComponent<PolygonCollider2D>();
		_shape = GetComponent<Shape>();
		_gameEngine = FindObjectOfType<GameEngine>();
		_model = FindObjectOfType<DrawingModel>();
		_scaleIconSequences = new List<Sequence>();
		_scaleImages = new List<GameObject>();
		// _radius starts at 1 although the mesh is scaled to 1.4 below; ScaleFromRadius never
		// writes _radius.
		_radius = 1;
		_distance = 0;
		_cachedRadius = 2;
		// Index 0 tints the wheel and index 2 the icons, so the array needs at least three
		// entries.
		Color[] colors = _gameEngine.GetColorForPlayerID(_model.PlayerID);
		_wheelColor = colors[0];
		_iconColor = colors[2];
		ScaleFromRadius(1.4f, false);
		AddInsideDragIcon();
		AddInsideIcon();
		_icon.SetActive(false);
		AddResizeIcons();
		SetActiveResizeIcons(false);

		SetColorOnMesh(_wheelColor);
	}

	public void Reset()
	{
		// Kills the radius tween (on this) and any position, rotation or scale tween (on the
		// transform) before restoring defaults.
		HOTween.Kill(this);
		HOTween.Kill(transform);
		_icon.SetActive(false);
		_dragIcon.SetActive(true);
		SetActiveResizeIcons(false);
		_reset = true;
		_distance = 0;
		_radius = 1.4f;
		_cachedRadius = 2f;

		ScaleFromRadius(1.4f, false);
		SetColorOnMesh(_wheelColor);
		ChangeLayer(transform, LayerMask.NameToLayer("UIMesh"));
	}

	public void Released()
	{
		ChangeLayer(transform, LayerMask.NameToLayer("Default"));
	}

	public void Dragging()
	{
		ChangeLayer(transform, LayerMask.NameToLayer("UIMesh"));
	}

	public void SetWheelAsActiveWheel()
	{
		_dragIcon.SetActive(false);
		_reset = false;
		animatableRadius = 1.4f;
			// A cached size of 1 is replaced by 2, the default grown size, before animating up
			// from 1.4.
			if (_cachedRadius == 1) 
			{
				_cachedRadius = 2;
			}
		AnimateScale (_cachedRadius);
		_icon.SetActive(true);
		SetToNotConnected(true);
	}

	public void AddInsideDragIcon()
	{
		_dragIcon = Instantiate(Resources.Load("GameAssets/InnerDragWheel")) as GameObject;
		_dragIcon.transform.parent = transform;
		_dragIcon.transform.localScale = new Vector3(0.008f, 0.008f, 1);
		_dragIcon.transform.localPosition = new Vector3(0, 0, -1);
		_dragIcon.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 180));
		_dragIcon.layer = gameObject.layer;
		_dragIcon.transform.FindChild("WheelHubcap").GetComponent<tk2dSprite>().color = _iconColor;
		ChangeLayer(_dragIcon.transform, gameObject.layer);
	}

	public void AddInsideIcon()
	{
		_icon = Instantiate(Resources.Load("GameAssets/InnerWheel")) as GameObject;
		_icon.transform.parent = transform;
		_icon.transform.localScale = new Vector3(0.008f, 0.008f, 1);
		_icon.transform.localPosition = new Vector3(0, 0, -1);
		_icon.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 180));
		_icon.layer = gameObject.layer;
		_icon.transform.FindChild("WheelHubcap").GetComponent<tk2dSprite>().color = _iconColor;
		ChangeLayer(_icon.transform, LayerMask.NameToLayer("UIMesh"));
	}

	public void AddResizeIcons()
	{
		for (int i = 0, il = 4; i < il; i++) 
		{
			GameObject scaleIcon = Instantiate(Resources.Load("GameAssets/ResizeIcon")) as GameObject;
			scaleIcon.transform.parent = transform;
			scaleIcon.transform.localScale = new Vector3(0.008f, 0.008f, 1);
			SetPositionAndOrientationOfScaleIcon(scaleIcon, i);
			_scaleImages.Add(scaleIcon);
			scaleIcon.layer = gameObject.layer;
			scaleIcon.GetComponent<tk2dSprite>().color = _iconColor;
			ChangeLayer(scaleIcon.transform, LayerMask.NameToLayer("UIMesh"));
		}
	}

	void SetActiveResizeIcons(bool active)
	{
		for (int i = 0, il = _scaleImages.Count; i < il; i++) 
		{
			_scaleImages[i].SetActive(active);
			SetPositionAndOrientationOfScaleIcon(_scaleImages[i], i);
		}
	}

	public void ChangeLayer(Transform t, int layer)
	{
		t.gameObject.layer= layer;
		foreach (Transform t2 in t)
		{
			t2.gameObject.layer=layer;
			ChangeLayer(t2, layer);
		}
	}

	/// <summary>
	/// Indices 0-3 put arrows at left, right, top and bottom, inset from the clamped radius by the
	/// sprite's extent plus a tenth of it (extent/2 - extent/2.5). Example: r 2 and extent 0.2 put
	/// arrow 0 at x = -2 + 0.2 + 0.02 = -1.78.
	/// </summary>
	public void SetPositionAndOrientationOfScaleIcon(GameObject go, int i)
	{
		float r = Mathf.Clamp (_radius, _config.lowerWheelScaleLimit, _config.upperWheelScaleLimit);
		if (i == 0) 
		{
			go.transform.localPosition = new Vector3(-r + go.renderer.bounds.extents.x + (go.renderer.bounds.extents.x/2 - go.renderer.bounds.extents.x/2.5f), 0, -1);
			go.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
		}

		if (i == 1) 
		{
			go.transform.localPosition = new Vector3(r - go.renderer.bounds.extents.x - (go.renderer.bounds.extents.x/2 - go.renderer.bounds.extents.x/2.5f), 0, -1);
			go.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
		}

		if (i == 2) 
		{
			go.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
			go.transform.localPosition = new Vector3(0, r - go.renderer.bounds.extents.y - (go.renderer.bounds.extents.y/2 - go.renderer.bounds.extents.y/2.5f), -1);
		}

		if (i == 3) 
		{
			go.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 270));
			go.transform.localPosition = new Vector3(0, -r + go.renderer.bounds.extents.y + (go.renderer.bounds.extents.y/2 - go.renderer.bounds.extents.y/2.5f), -1);
		}
	}

	public void Shrink()
	{
		
			// Only a wheel not already at the 1.4 default shrinks; its current radius is
			// remembered so it can be restored.
			if (_radius != 1.4f) {
				_cachedRadius = _radius;
				animatableRadius = _radius;
				AnimateScale (1.4f);
				SetActiveResizeIcons (false);
			}
		
	}

	void OnDestroy()
	{
		Destroy(_mesh);
		_mesh = null;
	}

	public void Dragged()
	{
		StopScaleAnimation();
		if (EventWheelDragged != null) {
			EventWheelDragged();
		}
	}

	public void SetToNotConnected(bool released)
	{
		Color col = _wheelColor;
		// Unconnected wheels use 20% alpha, but SetColorOnMesh forces full opacity at radius 1.4
		// or less.
		col.a = 0.2f;
		SetColorOnMesh(col);
		// Only a release plays the drop sound and restarts the arrow hints; a mid-drag call just
		// dims.
		if (released) 
		{
			_connected = false;
			SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().wheelDropSFX);
			AnimateScaleIcons();
		}

	}

	public void AnimateScaleIcons()
	{
		StopScaleAnimation();
		foreach (GameObject icon in _scaleImages) 
		{
				tk2dSprite sprite = icon.GetComponent<tk2dSprite>();
				Color col = _iconColor;
				// Each arrow loops forever: fade in over 0.25 s, fade out over 0.5 s, then wait
				// 0.25 s.
				col.a = 0;
				sprite.color = col;
				Sequence appearIcon = new Sequence();
				appearIcon.Append(HOTween.To(sprite, 0.25f, new TweenParms().Prop("color", _iconColor)));
				appearIcon.Append(HOTween.To(sprite, 0.5f, new TweenParms().Prop("color", col)));
				appearIcon.AppendInterval(0.25f);
				appearIcon.loops = -1;
				appearIcon.Play();
				Sequence moveIcon = new Sequence();
				// Shifts the arrow one unit along minus its right axis, which with the four
				// rotations set in SetPositionAndOrientationOfScaleIcon points toward the centre.
				moveIcon.Append(HOTween.To(icon.transform, 1, new TweenParms().Prop("localPosition", icon.transform.localPosition + -icon.transform.right)));
				moveIcon.loops = -1;
				moveIcon.Play();
				_scaleIconSequences.Add(appearIcon);
				_scaleIconSequences.Add(moveIcon);
		}
	}

	public void SetToConnected()
	{
		Color col = _wheelColor;
			SetColorOnMesh(col);
		// First connection: attach sound, a relative full turn, a 1.1 scale pulse there and back,
		// and visible resize arrows. A repeat connection only plays the drop sound.
		if (!_connected) {
			SoundProxy.PlaySFXOnce(CMSProxy.Instance.GetConfigVO().wheelAttachedSFX);
			_connected = true;
			HOTween.Kill(transform);
			HOTween.To(transform, 0.5f, new TweenParms().Prop("localRotation", new Vector3(0, 0, -360), true).Ease(EaseType.EaseInOutQuad));
			HOTween.To(transform, 0.25f, new TweenParms().Prop("localScale", new Vector3(1.1f, 1.1f, 1)).Ease(EaseType.EaseInOutQuad).Loops(2, LoopType.Yoyo));
			SetActiveResizeIcons(true);
		} else {
			SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().wheelDropSFX);
		}
		// Arrow hints restart after 0.5 s, the length of the connect spin.
		Invoke ("AnimateScaleIcons", 0.5f);
		if (EventWheelConnected != null) {
			EventWheelConnected();
		}
	}

	public void SetColorOnMesh(Color color)
	{
		if (_radius <= 1.4f)
		{
			color.a = 1;
		}
		if (_mesh != null) 
		{
			Vector3[] verts = _mesh.vertices;
			Color[] colors = new Color[verts.Length];
			for (int i = 0;  i < verts.Length; i++)
			{
				// Odd-index vertices are the ones ScaleFromRadius moves to the rim; blending them
				// halfway to white makes the rim lighter than the even-index vertices.
				if (i % 2 == 0) 
				{
					colors[i] = color;
				}else
				{
					colors[i] = Color.Lerp(color, Color.white, 0.5f);
				}
			}
			_mesh.colors = colors;
		}

		CircleBuilder.Instance.ResizeLoopsFromPoints(_mesh.vertices.ToList(), gameObject, _radius);
	}

	public void SetupDistance(float dist)
	{
		_distance = dist;
	}

	/// <summary>
	/// Resizes incrementally: diff is the change in finger distance since the last call, applied
	/// along rim vertex 1. With that vertex at radius 2 and the finger 0.3 farther out, the radius
	/// becomes 2.3.
	/// </summary>
	public void ScaleFromDistance(float dist, bool clamp = true)
	{
		float diff = dist - _distance;
		_radius = Vector3.Distance(CalculateNewScale(_mesh.vertices[1], diff), Vector3.zero);
		ScaleFromRadius(_radius, clamp);		

		for (int i = 0, il = _scaleImages.Count; i < il; i++) 
		{
			SetPositionAndOrientationOfScaleIcon(_scaleImages[i], i);
		}
		// ScaleFromRadius clamped the vertices; clamping _radius too keeps Shape and the arrows
		// within limits, so 3.2 becomes 3 under an upper limit of 3.
		_radius = Mathf.Clamp(_radius, _config.lowerWheelScaleLimit, _config.upperWheelScaleLimit);
		_shape.Radius = _radius;
		// Storing dist makes the next call measure only new movement.
		_distance = dist;
		if (EventWheelScaled != null) {
			EventWheelScaled();
		}

	}

	public void ScaleFromRadius(float rad, bool clamp = true)
	{
		Vector3[] v = _mesh.vertices;
		Vector2[] v2 = _polyCollider.points;
		// Only odd mesh vertices move to rad along their direction from the origin; even ones stay
		// put, while every collider point moves.
		for (int i = 0, il = v.Length; i < il; i++) 
		{
			if (i % 2 != 0) 
			{
				Vector3 direction = CalculateDirection(v[i], Vector3.zero);
				v[i] = direction * rad;
				if (clamp) {
					v[i] = Clamp(v[i]);
				}
			}
		}
		for (int i = 0, il = v2.Length; i < il; i++) 
		{
			Vector2 direction = CalculateDirection(v2[i], Vector3.zero);
			v2[i] = direction * rad;
			if (clamp) {
				v2[i] = Clamp(v2[i]);
			}
		}
		_mesh.vertices = v;
		CircleBuilder.Instance.ResizeLoopsFromPoints(v.ToList(), gameObject, rad);
		_shape.Points = v2;
		_shape.Radius = rad;
		_polyCollider.points = v2;
		// Also resets the arrow icons, so this runs on every update of AnimateScale's tween.
		StopScaleAnimation();
	}

	void StopScaleAnimation()
	{
		int i = 0;
		foreach (GameObject icon in _scaleImages) 
		{
			tk2dSprite sprite = icon.GetComponent<tk2dSprite>();
			sprite.color = _iconColor;
			SetPositionAndOrientationOfScaleIcon (icon, i);
			i++;
		}
		for (int j = 0, jl = _scaleIconSequences.Count; j < jl; j++) 
		{
			_scaleIconSequences[j].Kill();
		}
	}

	void AnimateScale(float radius)
	{
		HOTween.Kill(this);
		// Tweens animatableRadius over 0.2 s; each update rebuilds the mesh unclamped, and
		// completion commits the value to _radius.
		HOTween.To(this, 0.2f,new TweenParms().Prop("animatableRadius", radius).Ease(EaseType.EaseInQuad).OnUpdate(UpdateScaleAnimation).OnComplete(ScaleAnimationComplete));
		
	}

	public void UpdateScaleAnimation()
	{
		ScaleFromRadius(animatableRadius, false);
	}

	void ScaleAnimationComplete()
	{
		_radius = animatableRadius;
		// Arrows show only when the tween ended at the remembered size: shrinking to 1.4 hides
		// them, growing back shows them.
		if (animatableRadius != _cachedRadius) {
			SetActiveResizeIcons (false);
		}else {
			SetActiveResizeIcons (true);
		}
		AnimateScaleIcons();
	}

	Vector2 Clamp(Vector2 point)
	{
		// Tests the current _radius, not the point's own length, and snaps the point to whichever
		// limit was passed.
		if (_radius < _config.lowerWheelScaleLimit) {
			point = CalculateDirection(point, Vector2.zero) * _config.lowerWheelScaleLimit;
		}else if (_radius > _config.upperWheelScaleLimit) {
			point = CalculateDirection(point, Vector2.zero) * _config.upperWheelScaleLimit;
		}
		return point;
	}


	Vector2 CalculateNewScale(Vector2 vert, float scale)
	{
		Vector2 direction = CalculateDirection(vert, Vector2.zero);
		return vert + direction * scale;
	}
	
	Vector2 CalculateDirection(Vector2 start, Vector2 end) 
	{
		return (start - end).normalized;
	}

	public void MoveWheelToDeletion(Vector3 pos)
	{
		if (!_reset) { 
			HOTween.Kill(transform);
			pos.z = -1;
			// SpeedBased makes 30 a speed in units per second, so a longer trip takes longer.
			HOTween.To(transform, 30, new TweenParms().Prop("position", pos).Ease(EaseType.EaseInQuad).OnComplete(DispatchDeleteEvent).SpeedBased());
		}
	}

	public void DispatchDeleteEvent()
	{
		if (EventWheelDeleted != null) {
			EventWheelDeleted();
		}
	}

	public void RemoveIfNotConnected()
	{
		if (!_connected) {
			DestroyImmediate (gameObject);
		}
	}

	void SetState(WheelStates state)
	{
		_currentState = state;
	}

	bool IsState(WheelStates state)
	{
		return _currentState == state;
	}
}
