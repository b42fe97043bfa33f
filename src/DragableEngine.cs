/*
 * Lets the player drag this object with a pointer inside the drawing area. Awake subscribes press,
 * drag and release handlers to the input manager, and OnDestroy removes them. A press that
 * raycast-hits this transform starts a drag and stores the grab offset. Each drag event then moves
 * the object, clamped to the model's drawing bounds, and calls the model's EngineMoved. A release
 * that ends a drag plays the drop sound.
 */
using UnityEngine;
using System;

public class DragableEngine : MonoBehaviour
{
	#region Fields
	private Scaffolding.InputManager _inputManager;
	private bool _dragged = false;
	private Camera _meshCamera;
	private Camera _uiCamera;
	/// <summary>
	/// Object position minus the pointer's world position at press time, so the object keeps the
	/// point where it was grabbed instead of snapping its centre to the pointer.
	/// </summary>
	private Vector3 _offset;
	private DrawingModel _model;
	#endregion

	private void Awake()
	{
		_inputManager= gameObject.GetReference(typeof(Scaffolding.InputManager)) as Scaffolding.InputManager;
		_inputManager.EventPressed += HandleEventPressed;
		_inputManager.EventDragged += HandleEventDragged;
		_inputManager.EventReleased += HandleEventReleased;
		_meshCamera = GameObject.Find ("MeshCamera").camera;
		_uiCamera = GameObject.Find ("UICamera").camera;
		_model = FindObjectOfType<DrawingModel>();
	}

	private void HandleEventReleased (Scaffolding.InputTracker tracker)
	{
		if(_dragged)
		{
			SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().wheelDropSFX, 1f, 0f, false);
			_dragged = false;
		}
	}
	
	private void OnDestroy()
	{
		// Removing the handlers stops the input manager's events from still calling into this
		// destroyed component.
		_inputManager.EventPressed -= HandleEventPressed;
		_inputManager.EventDragged -= HandleEventDragged;
		_inputManager.EventReleased -= HandleEventReleased;
	}

	private void HandleEventDragged (Scaffolding.InputTracker tracker)
	{

		if(_dragged)
		{
			Vector3 drawingBounds = _model.DrawingBounds;

			Vector3 screenPos = _uiCamera.ScreenToWorldPoint(tracker.position);
		
			// Convert screenPos to work out how close to the edge of our bounds from center we can go
			Vector3 buffer = _uiCamera.ScreenToWorldPoint (_meshCamera.WorldToScreenPoint(transform.renderer.bounds.extents));

			// Clamp new screen position within our boundary limits
			Vector3 trueScreenPoint = _uiCamera.ScreenToWorldPoint (_meshCamera.WorldToScreenPoint (_offset));

			// The allowed range is half the drawing bounds on each side, shrunk by the renderer
			// extents and shifted by the grab offset, both converted to UI-camera space. For
			// example, bounds.x 10, buffer.x 1 and trueScreenPoint.x 0.5 give x in [-4.5, 3.5].
			screenPos.x = Mathf.Clamp(screenPos.x, -drawingBounds.x/2f + buffer.x - trueScreenPoint.x, drawingBounds.x/2f - buffer.x - trueScreenPoint.x);
			screenPos.y = Mathf.Clamp(screenPos.y, -drawingBounds.y/2f + buffer.y - trueScreenPoint.y, drawingBounds.y/2f - buffer.y - trueScreenPoint.y);

			// Maps the clamped UI-camera point back to mesh-camera world space through screen
			// coordinates.
			Vector3 pos = _meshCamera.ScreenToWorldPoint(_uiCamera.WorldToScreenPoint(screenPos));
		
			pos.z = transform.position.z;
			transform.position = pos + _offset;
			
			_model.EngineMoved();
		}
	}

	private void HandleEventPressed (Scaffolding.InputTracker tracker)
	{
		Vector3 pos = _meshCamera.ScreenToWorldPoint(tracker.position);
		
		RaycastHit2D hit = Physics2D.Raycast(pos, Vector3.forward);
    	// Only a collider on this exact transform starts a drag; a collider on any other object
    	// does not.
    	if (hit.collider != null && hit.collider.transform == transform) 
		{
			SoundProxy.PlaySFX(CMSProxy.Instance.GetConfigVO().wheelPickupSFX, 1f, 0f, false);
			_dragged = true;
			pos.z = transform.position.z;
			_offset = transform.position - (pos);
		}
	}
}
