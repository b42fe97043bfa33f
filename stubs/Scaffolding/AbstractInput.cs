// Stand-in for the studio's Scaffolding framework: AbstractInput, a view's touch-driven control fed by the InputManager. Written for this project.
using UnityEngine;

namespace Scaffolding
{
    public abstract class AbstractInput : MonoBehaviour
    {
        protected AbstractView _view;
        protected Collider _collider;
        protected InputManager _inputManager;
        bool _inputEnabled = true;
        bool _listening;

        // Events reach the handlers only while the component is enabled, active and not toggled off.
        protected bool AcceptsInput
        {
            get { return _inputEnabled && enabled && gameObject.activeInHierarchy; }
        }

        public virtual void Setup(AbstractView view)
        {
            _view = view;
            _inputEnabled = true;
            if (_collider == null)
            {
                _collider = GetComponent<Collider>();
            }
            Listen(true);
        }

        public virtual void Cleanup()
        {
        }

        public virtual void OnEnable()
        {
            Listen(true);
        }

        void OnDisable()
        {
            Listen(false);
        }

        public virtual void ToggleEnabledInput(bool enabled)
        {
            _inputEnabled = enabled;
        }

        public virtual void HandleEventPressed(InputTracker tracker)
        {
        }

        public virtual void HandleEventDragged(InputTracker tracker)
        {
        }

        public virtual void HandleEventReleased(InputTracker tracker)
        {
        }

        void Listen(bool on)
        {
            if (on == _listening)
            {
                return;
            }
            if (_inputManager == null)
            {
                _inputManager = FindObjectOfType<InputManager>();
                if (_inputManager == null)
                {
                    return;
                }
            }
            if (on)
            {
                _inputManager.EventPressed += OnPressed;
                _inputManager.EventDragged += OnDragged;
                _inputManager.EventReleased += OnReleased;
            }
            else
            {
                _inputManager.EventPressed -= OnPressed;
                _inputManager.EventDragged -= OnDragged;
                _inputManager.EventReleased -= OnReleased;
            }
            _listening = on;
        }

        void OnPressed(InputTracker tracker)
        {
            if (AcceptsInput)
            {
                HandleEventPressed(tracker);
            }
        }

        void OnDragged(InputTracker tracker)
        {
            if (AcceptsInput)
            {
                HandleEventDragged(tracker);
            }
        }

        void OnReleased(InputTracker tracker)
        {
            if (AcceptsInput)
            {
                HandleEventReleased(tracker);
            }
        }
    }
}
