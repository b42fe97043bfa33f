// Stand-in for Unity 4's Component and Behaviour (lifecycle state kept for Engine). Written for this project.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started, live;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }

        internal virtual bool IsEnabled { get { return true; } }

        public Renderer renderer { get { return go.renderer; } }
        public Collider2D collider2D { get { return go.collider2D; } }
        public Rigidbody2D rigidbody2D { get { return go.rigidbody2D; } }
        public Camera camera { get { return go.camera; } }
        public ParticleSystem particleSystem { get { return go.particleSystem; } }
        public Animation animation { get { return go.animation; } }

        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(string type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type) { return go.GetComponentsInChildren(type, false); }

        /// <summary>
        /// Compares the strings directly, so an undefined tag just gives false here, whereas Unity
        /// logs an error for a tag that is not defined in its tag manager.
        /// </summary>
        public bool CompareTag(string tag) { return go.tag == tag; }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    Engine.Refresh(this);
                }
            }
        }

        internal override bool IsEnabled { get { return isEnabled; } }
    }
}
