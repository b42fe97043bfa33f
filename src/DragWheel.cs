/*
 * Turns touch input into moving and resizing one wheel, and decides whether it is attached to a
 * drawing. Setup must run first: it subscribes to the InputManager's press, drag and release
 * events and adds the DragWheelDisplay that does all visuals. A press picks a state, drag events
 * are routed by that state, and release clears it and runs ClampPosition. Connection results go to
 * both the display and the shared DrawingModel.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Holoville.HOTween;
using Scaffolding;

public class DragWheel : MonoBehaviour
{
	public Camera inputCamera;
	public Camera UICamera;
	public float animatableRadius;
	public Vector3 UIButtonPosition;
	public DragWheelDisplay Display;
	public bool IgnoreBoundaries;

	InputManager _inputManager;
	Collider2D _collider;
	bool _canDrag;
	Vector3 _offset;
	bool _connected;
	/// <summary>
	/// Holds only touches that began on this wheel; events from other touches are ignored.
	/// </summary>
	List<InputTracker> _trackers;
	DrawingModel _model;
	int _touchCount;
	WheelStates _currentState;
	float _distance;
	Shape _shape;
	float _radius;
	GameEngine _gameEngine;
	Color _wheelColor;
	GameObject _icon;
	bool _shrink;
	List<GameObject> _scaleImages;

	public bool Connected{ get { return _connected; } }

	public void Setup()
	{
		_inputManager = FindObjectOfType(typeof(InputManager)) as InputManager;
		_inputManager.EventPressed += HandleEventPressed;
		_inputManager.EventDragged += HandleEventDragged;
		_inputManager.EventReleased += HandleEventReleased;
		_collider = transform.GetComponent<Collider2D>();
		Display = gameObject.AddComponent<DragWheelDisplay>();
		_trackers =  new List<InputTracker>();
		_model = FindObjectOfType<DrawingModel>();

	}

	public void SetEnabled(bool enabled)
	{
		_collider.enabled = enabled;
	}

	/// <summary>
	/// Leaves the wheel idle and undraggable until SetWheelAsActiveWheel is called again.
	/// </summary>
	public void Reset()
	{
		_shrink = false;
		_offset = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		_model.DeleteWheel(this);
		_canDrag = false;
		Display.Reset();

	}

	/// <summary>
	/// Depth comes from the index, z = 1 - (i+1)*2: index 0 gives -1 and index 1 gives -3.
	/// </summary>
	public void SetWheelAsActiveWheel(int i)
	{
		_model.AddWheel(this);
		Vector3 pos = transform.position;
		pos.z = 1-((i+1)*2);
		transform.position = pos;
		_canDrag = true;
		Display.SetWheelAsActiveWheel();
	}

	public void DeleteOut()
	{
		if (_shrink && _canDrag) 
		{
			Display.SetWheelAsActiveWheel();
			IgnoreBoundaries = false;
			_shrink = false;
		}
	}

	/// <summary>
	/// Shrinks once while over the delete area, with _shrink blocking repeats; DeleteOut regrows it
	/// to its remembered size.
	/// </summary>
	public void DeleteHover()
	{
			if (!_shrink && _canDrag) {
				Display.Shrink();
				IgnoreBoundaries = true;
				_shrink = true;
			}
	}

	void OnDestroy()
	{
		_inputManager.EventPressed -= HandleEventPressed;
		_inputManager.EventDragged -= HandleEventDragged;
		_inputManager.EventReleased -= HandleEventReleased;
		_model.DeleteWheel(this);
		_inputManager = null;
		_model = null;
	}

	void OnEnable()
	{
	}

	void HandleEventReleased (InputTracker tracker)
	{
		if (_trackers.Contains(tracker)) {
			_trackers.Remove(tracker);
		}else {
			return;
		}
		_touchCount--;
		_touchCount = Mathf.Clamp(_touchCount, 0, 2);
		SetState(WheelStates.None);
		ClampPosition();
		if (_canDrag) 
		{
			Display.Released();
		}

	}

	void HandleEventDragged (InputTracker tracker)
	{
		if (!_trackers.Contains(tracker)) {
			return;
		}
		if (IsState(WheelStates.Drag)) {
			Drag(tracker);
		}else if (IsState(WheelStates.Scale)) {
			Scale();
		}else if (IsState(WheelStates.ScaleSingleFinger)) {
			ScaleSingle();
		}
	}

	void HandleEventPressed (InputTracker tracker)
	{
		if (!_canDrag) {
			return;
		}
		// A 3D physics hit from the UI camera means the touch landed on UI, so the wheel ignores
		// it.
		Ray ray = UICamera.ScreenPointToRay(tracker.position);
		RaycastHit raycast;
		if (Physics.Raycast(ray, out raycast, Mathf.Infinity)) {
			return;
		}

		RaycastHit2D rc = Physics2D.Raycast(inputCamera.ScreenToWorldPoint(tracker.position), Vector3.forward);
		        if (rc.collider != null && rc.collider.Equals(_collider)) 
				{
					_touchCount++;
					Vector3 mouseWorldPoint = inputCamera.ScreenToWorldPoint(tracker.position);
					mouseWorldPoint.z = transform.position.z;
					float distanceToPointer = Vector3.Distance(mouseWorldPoint, transform.position);
					// Added before the setup calls because they read _trackers[0] and
					// _trackers[1].
					AddTracker(tracker);
					if (_touchCount == 2) {
						SetupPinchScale();
					} else if (distanceToPointer > 1.1f) {
						SetupSingleScale();
					} else {
						SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().wheelPickupSFX);
						Display.Dragging();
						SetState(WheelStates.Drag);
					}
					Vector3 v = inputCamera.ScreenToWorldPoint(tracker.position);
					// Offset from finger to centre, so Drag keeps the grabbed point under the
					// finger.
					_offset = transform.position - v;
				}

	}

	void ClampPosition ()
	{
		// Position and radius margin are mapped into UI-camera space, where DrawingBounds is a
		// size centred on the origin.
		Vector2 screenBounds = _model.DrawingBounds;
		Vector3 pos = UICamera.ScreenToWorldPoint (inputCamera.WorldToScreenPoint (transform.position));
		Vector3 wheelPoint = UICamera.ScreenToWorldPoint (inputCamera.WorldToScreenPoint (new Vector3 (Display.Radius, Display.Radius, 0)));
		// Centre out of bounds: mark unconnected, shrink and send toward the delete button; the
		// delete event is raised now and again when the move completes.
		if (pos.x < -screenBounds.x / 2 || pos.x > screenBounds.x / 2 || pos.y < -screenBounds.y / 2 || pos.y > screenBounds.y / 2) {
			Display.SetToNotConnected(true);
			_connected = false;
			DeleteHover();
			Display.MoveWheelToDeletion(UIButtonPosition);
			Display.DispatchDeleteEvent();
			return;
		}
		// Only 70% of the margin must stay inside. With width 10 and margin 1, x may span -4.3 to
		// 4.3; 4.6 is tweened back to 4.3.
		float factor = 0.7f;
		if (pos.x > -screenBounds.x / 2 + wheelPoint.x*factor && pos.x < screenBounds.x / 2 - wheelPoint.x*factor && pos.y > -screenBounds.y / 2 + wheelPoint.y*factor && pos.y < screenBounds.y / 2 - wheelPoint.y*factor) {
			CheckOverlap ();
		}else{
			pos.x = Mathf.Clamp(pos.x, -screenBounds.x / 2 +wheelPoint.x * factor, screenBounds.x / 2 - wheelPoint.x * factor);
			pos.y = Mathf.Clamp(pos.y, -screenBounds.y / 2 +wheelPoint.y * factor, screenBounds.y / 2 - wheelPoint.y * factor);

			Vector3 newPos = inputCamera.ScreenToWorldPoint (UICamera.WorldToScreenPoint (pos))	;
			newPos.z = transform.position.z;
			// Stops any running position tween first; this tween's completion re-runs the overlap
			// check.
			HOTween.Kill (transform);
			SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().wheelCorrectionSFX);
			HOTween.To(transform, 0.2f, new TweenParms().Prop("position", newPos).Ease(EaseType.EaseInOutQuad).OnComplete(CheckOverlapTween));
		}

	}

	void CheckOverlapTween(TweenEvent evt)
	{
		CheckOverlap (true);
	}

	public void AddTracker(InputTracker tracker)
	{
		if (!_trackers.Contains(tracker)) {
			_trackers.Add(tracker);
		}
	}

	void SetupPinchScale()
	{
		Vector3 v1 = inputCamera.ScreenToWorldPoint(_trackers[0].position);
		v1.z = transform.position.z;
		Vector3 v2 = inputCamera.ScreenToWorldPoint(_trackers[1].position);
		v2.z = transform.position.z;
		Display.SetupDistance(Vector3.Distance(v1, v2) / 2);
		SetState(WheelStates.Scale);
	}

	void SetupSingleScale()
	{
		Vector3 v1 = inputCamera.ScreenToWorldPoint(_trackers[0].position);
		v1.z = transform.position.z;
		Display.SetupDistance(Vector3.Distance(transform.position, v1));
		SetState(WheelStates.ScaleSingleFinger);
	}

	public Vector3 GetUIPosition()
	{
		Vector3 positionUI = inputCamera.WorldToScreenPoint(transform.position);
		positionUI = UICamera.ScreenToWorldPoint(positionUI);
		return positionUI;
	}

	public void CheckOverlap(bool playSFX = true)
	{
		// Unity's overloaded comparison makes this false once the wheel is destroyed, so a late
		// call does nothing.
		if (this != null) {
				Collider2D[] colliders = Physics2D.OverlapCircleAll (transform.position, Display.Radius);

				if (colliders.Length < 1) {
					_model.ChangeConnectedStateOfWheel (this, false);	
					if (_canDrag) {
						Display.SetToNotConnected (true);
						_connected = false;
					}
				} else {
					// Connected only if some collider within the radius is named DrawnObject.
					bool connected = false;
					foreach (Collider2D collider in colliders) {
						if (collider.name == "DrawnObject") {
							connected = true;
						}
					}
					if (connected) {
						_model.ChangeConnectedStateOfWheel (this, true);	
						_connected = true;
						Display.SetToConnected ();
					} else {
						_model.ChangeConnectedStateOfWheel (this, false);	
						Display.SetToNotConnected (playSFX);
						_connected = false;
					}
				}
		}
	} 

	public void Drag(InputTracker tracker)
	{
				
		Vector3 v = inputCamera.ScreenToWorldPoint(tracker.position);
		float oldZ = transform.position.z;
		// While shrunk, x is pinned to the delete button's x, so the wheel slides only vertically.
		if (_shrink) {
			v.x = UIButtonPosition.x;
			_offset.x = 0;
		}
		v = v + _offset;
		v.z = oldZ;

		transform.position = v;
		Display.Dragged();
		if (_canDrag) {
			// Dims without sound while moving; the connection is settled on release.
			Display.SetToNotConnected(false);
		}
	}

	public void Scale()
	{
		Vector3 v1 = inputCamera.ScreenToWorldPoint(_trackers[0].position);
		v1.z = transform.position.z;
		Vector3 v2 = inputCamera.ScreenToWorldPoint(_trackers[1].position);
		v2.z = transform.position.z;
		// Half the finger spacing serves as the radius-like distance compared with the previous
		// event.
		float dist = Vector3.Distance(v1, v2) / 2;
		if (_distance == -1) {
			_distance = dist;
		}
		Display.ScaleFromDistance (dist, true);
		_model.WheelScaled ();
	}

	public void ScaleSingle()
	{
		Vector3 v1 = inputCamera.ScreenToWorldPoint(_trackers[0].position);
		v1.z = transform.position.z;
		float dist = Vector3.Distance(transform.position, v1);
		if (_distance == -1) {
			_distance = dist;
		}
		Display.ScaleFromDistance (dist, true);
		_model.WheelScaled ();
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
