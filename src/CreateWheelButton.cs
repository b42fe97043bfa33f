/*
 * Manages a capped stack of wheel meshes drawn beside a UI button. It builds the wheels after
 * setup, hands out the next one when the button is clicked or dragged out, and returns a placed
 * wheel to the stack when it is released near the button. The code treats _wheels as ordered: the
 * first _model.CreatedWheels.Count entries are wheels in use and the rest form the stack, which
 * AnimateWheelStack tweens into place. Positions are found by taking the button from UI-camera
 * space through screen coordinates into mesh-camera space.
 */
using UnityEngine;
using Scaffolding;
using System.Collections.Generic;
using Holoville.HOTween;
using System.Linq;

public class CreateWheelButton : DragOutButton {

	CircleBuilder _wheelBuilder;
	DragWheel _wheel;
	/// <summary>
	/// True only between a drag out of the button and its release. Clicks leave it false, so only
	/// drags move the handed-out wheel.
	/// </summary>
	bool _dragging;
	DrawingView _drawingView;
	Camera _meshCamera;
	Camera _UICamera;

	List<DragWheel> _wheels;
	DrawingModel _model;
	tk2dTextMesh _wheelCountText;
	DragWheel _lastActiveWheel;
	int _internalWheelCount;

	tk2dSlicedSprite _bg;
	tk2dSlicedSprite _dock;

	/// <summary>
	/// While true, releasing the button does not show the finger hint over the last wheel.
	/// </summary>
	bool _scaledWheel;

	public override void Setup (AbstractView view)
	{
		base.Setup (view);

        _wheelBuilder = FindObjectOfType<CircleBuilder>();
        _drawingView = FindObjectOfType<DrawingView>();
        _meshCamera = GameObject.Find("MeshCamera").camera;
        _UICamera = GameObject.Find("UICamera").camera;
        _model = FindObjectOfType<DrawingModel>();
		
		_wheelCountText = transform.FindChild<tk2dTextMesh>("WheelCount");

		_bg = transform.FindChild<tk2dSlicedSprite>("_up/Sprite");
		_dock = transform.FindChild<tk2dSlicedSprite>("dock");

		// Wheels already in the model are adopted into the list and subscribed to before the rest
		// of the stack is built. Cleanup removes the same four handlers.
		if(_model.CreatedWheels.Count > 0)
		{
			_wheels = new List<DragWheel>();

			foreach(var kvp in _model.CreatedWheels)
			{
				_wheels.Add(kvp.Key);
				kvp.Key.Display.EventWheelDeleted += CheckForWheelDeletion;
				kvp.Key.Display.EventWheelConnected += HandleEventWheelConnected;
                kvp.Key.Display.EventWheelScaled += HandleEventWheelScaled;
				kvp.Key.Display.EventWheelDragged += HandleEventWheelDragged;
			}

			// The build runs 0.1 s later through Invoke rather than during Setup.
			Invoke("BuildButtonWheels", 0.1f);	
		}

		_model.EventUndoAll += HandleEventUndoAll;
	}

	void HandleEventWheelScaled ()
	{
        _drawingView.FinishedUsingFinger();
        _scaledWheel = true;
	}
	
	void HandleEventWheelDragged ()
	{   _drawingView.HideWheelFinger();
	}

	void HandleEventWheelConnected ()
	{
	}

	public void CheckOverlapOnWheels()
	{
		if(_wheels != null)
		{
			foreach(DragWheel wheel in _wheels)
			{
				wheel.CheckOverlap(false);
			}
		}
	}

	public override void Cleanup ()
	{
		if(_wheels != null)
		{
			foreach(DragWheel wheel in _wheels)
			{
				wheel.Display.EventWheelDeleted -= CheckForWheelDeletion;
				wheel.Display.EventWheelConnected -= HandleEventWheelConnected;
                wheel.Display.EventWheelScaled -= HandleEventWheelScaled;
				wheel.Display.EventWheelDragged -= HandleEventWheelDragged;
			}
		}

		base.Cleanup ();

		_model.EventUndoAll -= HandleEventUndoAll;
	}

	public void SetupWheels()
	{
		// Both branches schedule the same build; the list is created only if it is absent.
		if(_wheels == null)
		{	
			_wheels = new List<DragWheel>();
		
			Invoke("BuildButtonWheels", 0.1f);
		}
		else
		{
			Invoke("BuildButtonWheels", 0.1f);
		}
	}

	void HandleEventUndoAll ()
	{
		if(_wheels == null) return;

		// Every wheel is sent back under the button, and the stack animation then moves the
		// stacked ones into their slots.
		for(int i = 0, n = _wheels.Count; i < n; i++)
		{
			ResetWheel(i);
		}
        
        _scaledWheel = false;
        _dragging = false;
		AnimateWheelStack();
	}

	void ResetWheel(int i)
	{
		// The button's UI-camera position is mapped through screen space into mesh-camera world
		// space, and z is pinned to -1.
		Vector3 position = _meshCamera.ScreenToWorldPoint(_UICamera.WorldToScreenPoint(transform.position));
		position.z = -1;

		// count is the number of stacked wheels plus one. With a cap of 4, one created wheel and a
		// wheel 1 unit tall, the wheel starts at 1 - 4 × 0.5 × 1.4 = 1.8 below the button point.
		int count = CMSProxy.Instance.GetConfigVO().defaultWheelCap - _model.CreatedWheels.Count + 1;

		float yBounds = _wheels[i].GetComponent<MeshRenderer>().bounds.size.y;

		_wheels[i].transform.position = (position + (Vector3.up * yBounds)) - Vector3.up * (count * (yBounds/2) * 1.4f);
		_wheels[i].transform.parent = transform;
		_wheels[i].transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
		_wheels[i].gameObject.layer = LayerMask.NameToLayer("UIMesh");

		_wheels[i].Reset();

		_wheels[i].gameObject.SetActive(true);

	}

	void BuildButtonWheels()
	{
		// A count of zero means the cap is used up, so nothing is built and no wheel is active.
		_internalWheelCount = CMSProxy.Instance.GetConfigVO().defaultWheelCap - _model.CreatedWheels.Count;

		if(_internalWheelCount == 0)
		{
			_wheel = null;
			return;
		}

		// Builds one wheel. ButtonWheelBuilt calls back here until the list holds the cap, so the
		// stack fills in a single call chain.
		if(_wheels.Count < CMSProxy.Instance.GetConfigVO().defaultWheelCap)
		{
			ButtonWheelBuilt(_wheelBuilder.BuildCircle2D());
		}
		else
		{
			AnimateWheelStack();
		}
	}

	void ButtonWheelBuilt(Shape shape)
	{	
		var go = shape.BuiltGameObject;

		Vector3 position = _meshCamera.ScreenToWorldPoint(_UICamera.WorldToScreenPoint(transform.position));
		position.z = -1;

		float yBounds = go.GetComponent<MeshRenderer>().bounds.size.y;

		// For the third wheel (Count 2) with a height of 1, the wheel sits 1 + 2 × 0.5 × 1.4 = 2.4
		// above the button point. Slots are 0.7 of the wheel height apart, so neighbours overlap.
		go.transform.position = (position + (Vector3.up * yBounds)) + Vector3.up * (_wheels.Count * (yBounds/2) * 1.4f);
		go.layer = LayerMask.NameToLayer("UIMesh");
		go.transform.parent = transform;
		go.transform.localRotation = Quaternion.Euler(new Vector3(0,0,0));

		// The collider follows the built shape's outline points.
		PolygonCollider2D collider = go.AddComponent<PolygonCollider2D>();
		collider.points = shape.Points;
		
		_wheel = go.AddComponent<DragWheel>();
		_wheel.inputCamera = _meshCamera;
		_wheel.UICamera = _UICamera;
		_wheel.UIButtonPosition = _meshCamera.ScreenToWorldPoint(_UICamera.WorldToScreenPoint(transform.position));
		_wheel.Setup();
		
		_wheel.Display.EventWheelDeleted += CheckForWheelDeletion;
		_wheel.Display.EventWheelConnected += HandleEventWheelConnected;
        _wheel.Display.EventWheelScaled += HandleEventWheelScaled;
		_wheel.Display.EventWheelDragged += HandleEventWheelDragged;

		_wheels.Add(_wheel);

       	_scaledWheel = false;

		if(_wheels.Count < CMSProxy.Instance.GetConfigVO().defaultWheelCap)
		{
			BuildButtonWheels();
		}
		else
		{
			// Once the list is full, _wheel points at the first entry.
			_wheel = _wheels[0];
			AnimateWheelStack();
		}
	}

	public override void OnEnable ()
	{
		base.OnEnable ();
 
		UpdateRemainingWheelText();

		if(_wheels != null)
		{
			AnimateWheelStack();
		}
	}

	public override void DraggedOutButton()
	{
		base.DraggedOutButton();

		_dragging = true;

		BuildCircle();
	}

	public override void ClickedButton ()
	{
		base.ClickedButton();

		BuildCircle();
	}

    void BuildCircle()
    {
		WheelBuilt();
    }

	void WheelBuilt()
	{
		if(_model.GetRemainingWheelCount() > 0)
		{	
			// The next wheel is the first stacked one, at index CreatedWheels.Count. With none
			// remaining, nothing changes.
			_wheel = _wheels[_model.CreatedWheels.Count];
		}
		else
		{
			return;
		}

		_wheel.SetWheelAsActiveWheel(_wheels.IndexOf(_wheel));
		// Stops any stack tween so it no longer moves the wheel being handed out.
		HOTween.Kill(_wheel.transform);

		_wheel.inputCamera = _meshCamera;
		_wheel.UICamera = _UICamera;
		_drawingView.WheelDrawn(_wheel.gameObject);

		AnimateWheelStack();
		UpdateRemainingWheelText();
	}

	public void AnimateWheelStack(bool resetPosition = false)
	{
		// length is the number of stacked wheels, and n skips past the wheels in use.
		int length = _wheels.Count - _model.CreatedWheels.Count;

		#region Tweens
		Vector3 position = _meshCamera.ScreenToWorldPoint(_UICamera.WorldToScreenPoint(transform.position));
		position.z = -1;
		
		for(int i = 0; i < length; i++)
		{
			var n = i + _model.CreatedWheels.Count;
			
			HOTween.Kill(_wheels[n].transform);

			float yBounds = _wheels[n].GetComponent<MeshRenderer>().bounds.size.y;

			if(resetPosition)
			{
				// With resetPosition, each wheel first snaps 3 units above the button (a minus on
				// a negative) so the stack drops in from above.
				_wheels[n].transform.position = (position - Vector3.up * -3f) + Vector3.up * (i * (yBounds/2) * 1.4f);
			}

			// Each wheel tweens over 1 s with a bounce to 1.8 below the button plus 0.7 × height
			// per slot. For a height of 1, slot 0 lands at -1.8 and slot 1 at -1.1.
			HOTween.To(_wheels[n].transform, 1f, new TweenParms().Prop("position", position - Vector3.up * 1.8f + Vector3.up * (i * (yBounds/2) * 1.4f)).Ease(EaseType.EaseOutBounce));
		}
		#endregion
	}

	public void HideWheelStack()
	{
		int length = _wheels.Count - _model.CreatedWheels.Count;
		
		#region Tweens
		Vector3 position = _meshCamera.ScreenToWorldPoint(_UICamera.WorldToScreenPoint(transform.position));
		position.z = -1;
		
		for(int i = 0; i < length; i++)
		{
			var n = i + _model.CreatedWheels.Count;
			
			// Stacked wheels are reparented to the button's parent and tweened over 0.3 s to 3
			// units above the button, keeping their slot spacing.
			_wheels[n].transform.parent = transform.parent;
			HOTween.Kill(_wheels[n].transform);

			float yBounds = _wheels[n].GetComponent<MeshRenderer>().bounds.size.y;
			HOTween.To(_wheels[n].transform, 0.3f, new TweenParms().Prop("position", position - Vector3.up * -3f + Vector3.up * (i * (yBounds/2) * 1.4f)).Ease(EaseType.EaseInOutQuad));
		}
		#endregion
	}

	void UpdateRemainingWheelText ()
	{
		if(_wheelCountText != null)
		{	
			string wheelString = _model.GetRemainingWheelCount().ToString();
			wheelString += " wheel";
			// Gives "1 wheel" for a count of one, and "0 wheels" or "3 wheels" otherwise.
			wheelString += (_model.GetRemainingWheelCount() == 1 ? string.Empty : "s");

			_wheelCountText.text = wheelString;
		}
	}

	public override void HandleEventDragged (InputTracker tracker)
	{
		base.HandleEventDragged(tracker);

		// The drag is forwarded only after a drag-out, and only while a wheel is active.
		if(_dragging && _wheel != null)
		{
			_wheel.Drag(tracker);
			_wheel.AddTracker(tracker);
		}

		
		// Highlights a placed wheel that is within delete range. When none is in range, the last
		// highlighted one gets DeleteOut.
		DragWheel wheel = GetWheelWithinDeleteDistance();
	
		if(wheel != null)
		{
			wheel.DeleteHover();
			_lastActiveWheel = wheel;
		}	
		else if(_lastActiveWheel != null)
		{
			_lastActiveWheel.DeleteOut();
		}
	}

	public override void HandleEventReleased (InputTracker tracker)
	{
		base.HandleEventReleased(tracker);
		
		// After a drag, and while below the cap, _wheel moves to the new first stacked wheel.
		if(_dragging && (_model.CreatedWheels.Count < CMSProxy.Instance.GetConfigVO().defaultWheelCap))
		{	
			_wheel = _wheels[_model.CreatedWheels.Count];
		}

		_lastActiveWheel = null;
		_dragging = false;
		CheckForWheelDeletion();

		CheckOverlapOnWheels();

		// Shows the finger hint at the most recently placed wheel, list index Count - 1.
		if(_model.CreatedWheels.Count > 0 && !_scaledWheel)
		{
			_drawingView.ShowFingerForWheel(_wheels[_model.CreatedWheels.Count-1].transform.position);
		}
	}

	DragWheel GetWheelWithinDeleteDistance()
	{
		if(_model.CreatedWheels != null) 
		{
			foreach(var kvp in _model.CreatedWheels)
			{
				var wheelPos = kvp.Key.GetUIPosition();
				var myPos = transform.position;
				// z is copied from the button so that only the x and y distance counts. The first
				// match in dictionary order is returned.
				wheelPos.z = myPos.z;

				if(Vector3.Distance(wheelPos, transform.position) < CMSProxy.Instance.GetConfigVO().distanceFromWheelButtonToDelete)
				{
					return kvp.Key;
				}
			}
		}

		return null;
	}

	void CheckForWheelDeletion()
	{
        _drawingView.HideWheelFinger();
		DragWheel wheel = GetWheelWithinDeleteDistance();

		if(wheel == null) return;

		_model.DeleteWheel(wheel);

		// Checks whether the wheel near the button belongs to this button's list.
		DragWheel[] returningWheels = _wheels.Where(n => n == wheel).ToArray();

		if(returningWheels.Length > 0)
		{
			SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().wheelReturnSFX, 1, 0, false);

			// Stops tweens on both the wheel and its transform before it is moved.
			HOTween.Kill(returningWheels[0]);
			HOTween.Kill(returningWheels[0].transform);
			returningWheels[0].IgnoreBoundaries = true;

			// Moving the wheel to the end keeps stacked wheels at the tail. ResetWheel then places
			// it under the button, and AnimateWheelStack(true) drops the whole stack in from
			// above.
			_wheels.Remove(returningWheels[0]);
			_wheels.Add(returningWheels[0]);

			int index = _wheels.Count-1;

			ResetWheel(index);

			AnimateWheelStack(true);

			FlashButton();
		}
		else
		{
			// A wheel outside the list is destroyed, and the stack is rebuilt up to the cap.
			Destroy(wheel.gameObject);

			_internalWheelCount = CMSProxy.Instance.GetConfigVO().defaultWheelCap - _model.CreatedWheels.Count;

			BuildButtonWheels();
		}

		ToggleButtonInactive(true);
		UpdateRemainingWheelText();
	}

	public override void ToggleEnabledInput (bool enabled)
	{
		base.ToggleEnabledInput (enabled);

		// _collider is the button's collider from the base class (none before the button first
		// shows, as the base class allows for). Each placed wheel follows the same enabled state.
		if(_collider != null)
			_collider.enabled = enabled;

		if(_model.CreatedWheels != null) 
		{
			foreach(var kvp in _model.CreatedWheels)
			{
				kvp.Key.SetEnabled(enabled);
			}
		}
	}

	void FlashButton()
	{
		// Two yoyo loops of 0.3 s each fade the background and dock to white and back once.
		HOTween.To(_bg, 0.3f, new TweenParms().Prop("color", Color.white).Loops(2, LoopType.Yoyo).Ease(EaseType.EaseInOutQuad));
		HOTween.To(_dock, 0.3f, new TweenParms().Prop("color", Color.white).Loops(2, LoopType.Yoyo).Ease(EaseType.EaseInOutQuad));
	}
}
