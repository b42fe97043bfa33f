// Stand-in for the studio's Scaffolding framework: SObject, the keyed data bag handed between views. Written for this project.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Scaffolding
{
    public class SObject
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void AddBool(string key, bool value) { _values[key] = value; }
        public void AddString(string key, string value) { _values[key] = value; }
        public void AddColor(string key, Color value) { _values[key] = value; }
        public void AddType(string key, Type value) { _values[key] = value; }

        public bool GetBool(string key) { return _values.TryGetValue(key, out object v) && v is bool b && b; }
        public string GetString(string key) { return _values.TryGetValue(key, out object v) ? v as string : null; }
        public Color GetColor(string key) { return _values.TryGetValue(key, out object v) && v is Color c ? c : default(Color); }
        public Type GetType(string key) { return _values.TryGetValue(key, out object v) ? v as Type : null; }
    }
}
