/*
 * A button with up, down and inactive states, each a child object with its own collider. It fires
 * its single handler on a release over the button, or as soon as a press that began on it is
 * dragged off. Each event raycasts from the UI camera against _collider, which ChangeState points
 * at the shown state's collider. Once ToggleButtonInactive(false) sets _currState to Inactive,
 * ChangeState ignores every call until ToggleButtonInactive(true).
 */
using System;
using UnityEngine;
using Scaffolding;

public class DragOutButton : AbstractInput
{
    Camera                  _inputCamera;

    GameObject              _up;
    GameObject              _down;
    GameObject              _inactive;

    State                   _currState;

    enum State
    {
        Up,
        Down,
        Inactive
    }

    bool                    _hitButton;

    System.Action           _pressedHandler;

    /// <summary>
    /// Needs children named _up, _down and _inactive and a scene object named UICamera.
    /// </summary>
    public override void Setup(AbstractView view)
    {
        base.Setup(view);

        _up = transform.FindChild("_up").gameObject;
        _down = transform.FindChild("_down").gameObject;
        _inactive = transform.FindChild("_inactive").gameObject;

        ChangeState(State.Up);

        _inputCamera = GameObject.Find("UICamera").GetComponent<Camera>();
    }

    /// <summary>
    /// Replaces any earlier handler; only one is kept.
    /// </summary>
    public void AddPressedHandler(System.Action action)
    {
        _pressedHandler = action;
    }

    public override void HandleEventPressed(InputTracker tracker)
    {
        base.HandleEventPressed(tracker);

        // Uses 3D physics, so the state children need 3D colliders.
        Ray ray = _inputCamera.ScreenPointToRay(tracker.position);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity))
        {
            if(hit.collider == _collider)
            {
                ChangeState(State.Down);
                _hitButton = true;
            }
        }
    }

    public override void HandleEventReleased(InputTracker tracker)
    {
        base.HandleEventReleased(tracker);

        Ray ray = _inputCamera.ScreenPointToRay(tracker.position);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity))
        {
            // Fires only when the press began on the button and the release lands on the current
            // collider. The reset that follows clears the press either way.
            if (hit.collider == _collider && _hitButton)
            {
                ClickedButton();
            }
        }

        ChangeState(State.Up);
        _hitButton = false;
    }

    public override void HandleEventDragged(InputTracker tracker)
    {
        base.HandleEventDragged(tracker);

        Ray ray = _inputCamera.ScreenPointToRay(tracker.position);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, Mathf.Infinity))
        {
            // While a press is held, moving onto another collider or onto nothing fires the
            // handler at once. ChangeState(Up) clears _hitButton first, so neither later drags nor
            // the release fire again.
            if (hit.collider != _collider)
            {
                if (_hitButton)
                {
                    ChangeState(State.Up);
                    DraggedOutButton();
                }
            }
        }
        else
        {
            if (_hitButton)
            {
                ChangeState(State.Up);
                DraggedOutButton();
            }
        }
    }

    public virtual void DraggedOutButton()
    {
        if (_pressedHandler != null)
        {
            _pressedHandler();
        }
    }

    public virtual void ClickedButton()
    {
        if (_pressedHandler != null)
        {
            _pressedHandler();
        }
    }

    /// <summary>
    /// Entering Inactive calls ChangeState while _currState is still active, so the children switch
    /// before the guard locks. Leaving sets _currState to Up first, so the guard lets the switch
    /// through.
    /// </summary>
    public virtual void ToggleButtonInactive(bool active)
    {
        if (active)
        {
            _currState = State.Up;
            ChangeState(State.Up);
        }
        else
        {
            ChangeState(State.Inactive);
            _currState = State.Inactive;
        }

        // Points at the collider of the state just shown, which is enabled only while the button
        // is active.
        if (_collider != null)
        {
            _collider.enabled = active;
        }
    }

    /// <summary>
    /// Shows all three children, then hides the two not chosen and points _collider at the shown
    /// child's collider. Up also clears the press flag.
    /// </summary>
    private void ChangeState(State state)
    {
        if(_currState == State.Inactive)
        {
            return;
        }

        _up.SetActive(true);
        _down.SetActive(true);
        _inactive.SetActive(true);

        switch (state)
        {
            case State.Up:
                _down.SetActive(false);
                _inactive.SetActive(false);
                _collider = _up.GetComponentInChildren<Collider>();
                _hitButton = false;
                break;

            case State.Down:
                _up.SetActive(false);
                _inactive.SetActive(false);
                _collider = _down.GetComponentInChildren<Collider>();
                break;

            case State.Inactive:
                _up.SetActive(false);
                _down.SetActive(false);
                _collider = _inactive.GetComponentInChildren<Collider>();
                break;
        }
    }

}
