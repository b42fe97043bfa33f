// Stand-in for the studio's Scaffolding framework: AbstractButton / ScaffoldingButton, tapped through the InputManager (screen point
// hit-tested against the button's collider or renderer bounds through its camera). Written for this project.
using System;
using UnityEngine;

namespace Scaffolding
{
    public abstract class AbstractButton : AbstractInput
    {
        public enum ButtonState
        {
            Up,
            Down,
            VisuallyInactive
        }

        // Scene wiring, as the inspector would set it: on press, request the view of this type name
        // and/or send messageName to messageTarget.
        public string requestView;
        public GameObject messageTarget;
        public string messageName;
        // Camera that shows the button; when unset, the first camera whose culling mask holds its layer.
        public Camera inputCamera;

        ButtonState _state;
        Action _pressedHandlers;
        Action _downHandlers;
        InputTracker _tracker;

        public ButtonState State
        {
            get { return _state; }
        }

        public void AddButtonPressedHandlerNoButton(Action handler)
        {
            _pressedHandlers += handler;
        }

        public void AddButtonDownHandlerNoButton(Action handler)
        {
            _downHandlers += handler;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            _pressedHandlers = null;
            _downHandlers = null;
            _tracker = null;
        }

        // Shows the child named _up, _down or _inactive that matches the state, when the button has them.
        public void ChangeState(ButtonState state)
        {
            _state = state;
            ShowChild("_up", state == ButtonState.Up);
            ShowChild("_down", state == ButtonState.Down);
            ShowChild("_inactive", state == ButtonState.VisuallyInactive);
        }

        public override void ToggleEnabledInput(bool enabled)
        {
            base.ToggleEnabledInput(enabled);
            if (!enabled)
            {
                Lift();
            }
        }

        // Runs what a real tap on the button runs; false when the button takes no input now.
        public bool Press()
        {
            if (!AcceptsInput)
            {
                return false;
            }
            _downHandlers?.Invoke();
            Pressed();
            return true;
        }

        public override void HandleEventPressed(InputTracker tracker)
        {
            if (_tracker == null && HitTest(tracker.position))
            {
                _tracker = tracker;
                if (_state == ButtonState.Up)
                {
                    ChangeState(ButtonState.Down);
                }
                _downHandlers?.Invoke();
            }
        }

        public override void HandleEventDragged(InputTracker tracker)
        {
            if (tracker == _tracker && _state != ButtonState.VisuallyInactive)
            {
                ChangeState(HitTest(tracker.position) ? ButtonState.Down : ButtonState.Up);
            }
        }

        public override void HandleEventReleased(InputTracker tracker)
        {
            if (tracker != _tracker)
            {
                return;
            }
            Lift();
            if (HitTest(tracker.position))
            {
                Pressed();
            }
        }

        void Lift()
        {
            _tracker = null;
            if (_state == ButtonState.Down)
            {
                ChangeState(ButtonState.Up);
            }
        }

        void Pressed()
        {
            _pressedHandlers?.Invoke();
            if (messageTarget != null && !string.IsNullOrEmpty(messageName))
            {
                messageTarget.SendMessage(messageName);
            }
            if (!string.IsNullOrEmpty(requestView))
            {
                ViewManager manager = _view != null ? _view.Manager : FindObjectOfType<ViewManager>();
                manager.RequestView(requestView);
            }
        }

        void ShowChild(string childName, bool show)
        {
            Transform child = transform.Find(childName);
            if (child != null)
            {
                child.gameObject.SetActive(show);
            }
        }

        // The screen point's ray meets the plane of the bounds' centre inside the bounds' x/y extent.
        bool HitTest(Vector3 screenPoint)
        {
            Camera cam = inputCamera != null ? inputCamera : FindCamera();
            Bounds bounds;
            if (cam == null || !GetBounds(out bounds))
            {
                return false;
            }
            Ray ray = cam.ScreenPointToRay(screenPoint);
            if (Mathf.Abs(ray.direction.z) < 1e-6f)
            {
                return false;
            }
            Vector3 p = ray.GetPoint((bounds.center.z - ray.origin.z) / ray.direction.z);
            return p.x >= bounds.min.x && p.x <= bounds.max.x && p.y >= bounds.min.y && p.y <= bounds.max.y;
        }

        Camera FindCamera()
        {
            foreach (Camera cam in Camera.allCameras)
            {
                if ((cam.cullingMask & (1 << gameObject.layer)) != 0)
                {
                    return cam;
                }
            }
            return Camera.main;
        }

        bool GetBounds(out Bounds bounds)
        {
            Collider own = _collider != null ? _collider : GetComponent<Collider>();
            if (own != null && own.enabled)
            {
                bounds = own.bounds;
                return true;
            }
            bool found = false;
            bounds = new Bounds();
            foreach (Renderer r in GetComponentsInChildren<Renderer>())
            {
                if (!r.enabled)
                {
                    continue;
                }
                if (found)
                {
                    bounds.Encapsulate(r.bounds);
                }
                else
                {
                    bounds = r.bounds;
                    found = true;
                }
            }
            return found;
        }
    }

    public class ScaffoldingButton : AbstractButton
    {
    }
}
