// Stand-in for the studio's Scaffolding framework: ViewManager, one current screen plus overlays, with data handed to a view
// when it next shows. Views are the AbstractViews under this object (active or not) and any active ones in the scene:
// inactive templates, each showing a fresh copy (same name and parent) that is destroyed when its hide completes.
// Written for this project.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Scaffolding
{
    public class ViewManager : MonoBehaviour
    {
        const string DisableInputsOnOverlay = "Scaffolding:DisableInputsOnOverlay";

        // Type name of the view shown at startup.
        public string startView = "MainMenuView";

        readonly List<AbstractView> _views = new List<AbstractView>();
        readonly Dictionary<Type, AbstractView> _overlays = new Dictionary<Type, AbstractView>();
        readonly Dictionary<Type, SObject> _data = new Dictionary<Type, SObject>();
        readonly List<AbstractView> _inputBlockers = new List<AbstractView>();
        readonly HashSet<AbstractView> _copies = new HashSet<AbstractView>();
        bool _overridden;
        bool _started;

        public AbstractView CurrentScreen { get; private set; }

        // The screen (its template) being moved to while the current one hides; null otherwise.
        public AbstractView TargetScreen { get; private set; }

        // The caller takes over startup: nothing shows until it invokes the returned action.
        public Action OverrideStartupSequence()
        {
            _overridden = true;
            return StartUp;
        }

        void Start()
        {
            if (!_overridden)
            {
                StartUp();
            }
        }

        void StartUp()
        {
            if (_started)
            {
                return;
            }
            _started = true;
            FindViews();
            ChangeTo(GetView(v => v.GetType().Name == startView, startView));
        }

        public void RequestView<T>() where T : AbstractView
        {
            RequestView(typeof(T));
        }

        public void RequestView(Type type)
        {
            ChangeTo(GetView(type));
        }

        internal void RequestView(string typeName)
        {
            ChangeTo(GetView(v => v.GetType().Name == typeName, typeName));
        }

        public void RequestOverlayOpen<T>() where T : AbstractView
        {
            RequestOverlayOpen(typeof(T));
        }

        public void RequestOverlayOpen(Type type)
        {
            AbstractView template = GetView(type);
            if (_overlays.ContainsKey(type))
            {
                _data.Remove(type);
                return;
            }
            AbstractView view = Copy(template);
            _overlays[type] = view;
            SObject data = TakeData(type);
            if (data.GetBool(DisableInputsOnOverlay) && CurrentScreen != null)
            {
                _inputBlockers.Add(view);
                CurrentScreen.ToggleEnabledInputs(false);
            }
            Show(view, data);
        }

        public void RequestOverlayClose<T>() where T : AbstractView
        {
            RequestOverlayClose(typeof(T));
        }

        public void RequestOverlayClose(Type type)
        {
            AbstractView view;
            if (_overlays.TryGetValue(type, out view))
            {
                _overlays.Remove(type);
                view.OnHideStart();
            }
        }

        public Dictionary<Type, AbstractView> GetCurrentOverlays()
        {
            return _overlays;
        }

        internal void SendDataToView(Type type, SObject data)
        {
            _data[type] = data;
        }

        // A change already under way ends on the latest request.
        void ChangeTo(AbstractView view)
        {
            if (TargetScreen != null)
            {
                TargetScreen = view;
                return;
            }
            if (CurrentScreen != null && view.GetType() == CurrentScreen.GetType())
            {
                return;
            }
            TargetScreen = view;
            if (CurrentScreen == null)
            {
                ShowTarget();
            }
            else
            {
                CurrentScreen.OnHideStart();
            }
        }

        // Called by AbstractView.OnHideComplete.
        internal void ViewHidden(AbstractView view)
        {
            bool stillShown = view == CurrentScreen && TargetScreen == null || _overlays.ContainsValue(view);
            if (!stillShown)
            {
                _copies.Remove(view);
                view.gameObject.SetActive(false);
                Destroy(view.gameObject);
            }
            if (view == CurrentScreen && TargetScreen != null)
            {
                ShowTarget();
            }
            if (_inputBlockers.Remove(view) && CurrentScreen != null)
            {
                CurrentScreen.ToggleEnabledInputs(true);
            }
        }

        void ShowTarget()
        {
            AbstractView view = Copy(TargetScreen);
            TargetScreen = null;
            CurrentScreen = view;
            Show(view, TakeData(view.GetType()));
        }

        // Instantiate remaps the references inside the copied tree; the copy wakes once it is placed where its template is.
        AbstractView Copy(AbstractView template)
        {
            GameObject go = (GameObject)Instantiate(template.gameObject);
            go.name = template.name;
            go.transform.parent = template.transform.parent;
            go.transform.localPosition = template.transform.localPosition;
            go.transform.localRotation = template.transform.localRotation;
            go.transform.localScale = template.transform.localScale;
            AbstractView view = (AbstractView)go.GetComponent(template.GetType());
            _copies.Add(view);
            return view;
        }

        void Show(AbstractView view, SObject data)
        {
            view.gameObject.SetActive(true);
            view.Setup(this);
            view.OnShowStart(data);
        }

        SObject TakeData(Type type)
        {
            SObject data;
            if (_data.TryGetValue(type, out data))
            {
                _data.Remove(type);
                return data;
            }
            return new SObject();
        }

        AbstractView GetView(Type type)
        {
            return GetView(v => v.GetType() == type, type.Name);
        }

        AbstractView GetView(Predicate<AbstractView> match, string description)
        {
            AbstractView view = _views.Find(v => v != null && match(v));
            if (view == null)
            {
                FindViews();
                view = _views.Find(v => v != null && match(v));
            }
            if (view == null)
            {
                throw new InvalidOperationException("ViewManager: no view " + description + " in the scene");
            }
            return view;
        }

        void FindViews()
        {
            _views.RemoveAll(v => v == null);
            foreach (AbstractView view in GetComponentsInChildren<AbstractView>(true))
            {
                Register(view);
            }
            foreach (AbstractView view in FindObjectsOfType(typeof(AbstractView)))
            {
                Register(view);
            }
        }

        void Register(AbstractView view)
        {
            if (!_copies.Contains(view) && !_views.Contains(view))
            {
                view.gameObject.SetActive(false);
                _views.Add(view);
            }
        }
    }
}
