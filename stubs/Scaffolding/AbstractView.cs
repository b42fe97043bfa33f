// Stand-in for the studio's Scaffolding framework: AbstractView, a screen or overlay the ViewManager shows and hides. Written for this project.
// Each showing: Setup(manager) (sets up the view's inputs), OnShowStart(data), then OnShowComplete after transitionTime
// (next frame when 0). Hiding: OnHideStart, then OnHideComplete (cleans the inputs up and tells the manager).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Scaffolding
{
    public class AbstractView : MonoBehaviour
    {
        public float transitionTime;

        protected ViewManager _manager;
        readonly List<AbstractInput> _inputs = new List<AbstractInput>();
        int _transition;
        bool _showing;
        bool _hiding;

        public ViewManager Manager
        {
            get { return _manager; }
        }

        public bool IsShowing
        {
            get { return _showing; }
        }

        public bool IsHiding
        {
            get { return _hiding; }
        }

        public virtual void Setup(ViewManager manager)
        {
            _manager = manager;
        }

        // The inputs are set up here, after the view's own show-time setup that runs before base.OnShowStart.
        public virtual void OnShowStart(SObject data)
        {
            _inputs.Clear();
            foreach (AbstractInput input in GetComponentsInChildren<AbstractInput>(true))
            {
                input.Setup(this);
                _inputs.Add(input);
            }
            _hiding = false;
            _showing = true;
            StartCoroutine(Transition(++_transition, true));
        }

        public virtual void OnShowComplete()
        {
            _showing = false;
        }

        public virtual void OnHideStart()
        {
            _showing = false;
            _hiding = true;
            StartCoroutine(Transition(++_transition, false));
        }

        public virtual void OnHideComplete()
        {
            _hiding = false;
            foreach (AbstractInput input in _inputs)
            {
                if (input != null)
                {
                    input.Cleanup();
                }
            }
            _inputs.Clear();
            _manager.ViewHidden(this);
        }

        IEnumerator Transition(int id, bool show)
        {
            if (transitionTime > 0f)
            {
                yield return new WaitForSeconds(transitionTime);
            }
            else
            {
                yield return null;
            }
            if (id != _transition)
            {
                yield break;
            }
            if (show)
            {
                OnShowComplete();
            }
            else
            {
                OnHideComplete();
            }
        }

        public virtual void ToggleEnabledInputs(bool enabled)
        {
            foreach (AbstractInput input in _inputs)
            {
                if (input != null)
                {
                    input.ToggleEnabledInput(enabled);
                }
            }
        }

        public void DisableAllInputs()
        {
            ToggleEnabledInputs(false);
        }

        public void EnableAllInputs()
        {
            ToggleEnabledInputs(true);
        }

        public AbstractButton GetButtonForName(string buttonName)
        {
            foreach (AbstractButton button in GetComponentsInChildren<AbstractButton>(true))
            {
                if (button.name == buttonName)
                {
                    return button;
                }
            }
            return null;
        }

        public void RequestView<T>() where T : AbstractView
        {
            _manager.RequestView(typeof(T));
        }

        public void RequestView(Type type)
        {
            _manager.RequestView(type);
        }

        public void RequestOverlay<T>() where T : AbstractView
        {
            _manager.RequestOverlayOpen(typeof(T));
        }

        public void RequestOverlayClose<T>() where T : AbstractView
        {
            _manager.RequestOverlayClose(typeof(T));
        }

        public void SendDataToView<T>(SObject data) where T : AbstractView
        {
            _manager.SendDataToView(typeof(T), data);
        }

        public void SendDataToView(Type type, SObject data)
        {
            _manager.SendDataToView(type, data);
        }
    }
}
