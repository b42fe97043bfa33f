// Stand-in for Unity 4's TextAsset and ScriptableObject. Written for this project.
using System;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; private set; }

        internal TextAsset(string name, string text)
        {
            this.name = name;
            this.text = text;
        }

        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
    }
}
