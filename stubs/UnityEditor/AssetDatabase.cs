// Stand-in for Unity 4's UnityEditor.AssetDatabase: CreateAsset only. It writes the asset's serialized fields
// where the Resources stand-in reads them back ("Assets/" is Application.dataPath, "X.asset" is stored as
// "X.asset.json" in the {"type":..,"fields":{..}} form). Written for this project.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        public static void CreateAsset(Object asset, string path)
        {
            string file = Path.Combine(Application.dataPath, path.Substring("Assets/".Length)) + ".json";
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            JsonObject doc = new JsonObject { ["type"] = asset.GetType().Name, ["fields"] = Fields(asset) };
            // An asset already at the path is replaced, and what Resources had loaded of it is read again.
            File.WriteAllText(file, doc.ToJsonString());
            Resources.Clear();
        }

        // Public fields and [SerializeField] ones, as Unity serializes them.
        static JsonObject Fields(object value)
        {
            JsonObject fields = new JsonObject();
            foreach (FieldInfo f in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                {
                    fields[f.Name] = Write(f.GetValue(value));
                }
            }
            return fields;
        }

        // Objects by name (a resource path), lists as arrays, vectors and colours as arrays of their parts.
        static JsonNode Write(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string s:
                    return s;
                case bool b:
                    return b;
                case float n:
                    return n;
                case Enum e:
                    return e.ToString();
                case Object o:
                    return o.name;
                case IList list:
                    JsonArray items = new JsonArray();
                    foreach (object item in list)
                    {
                        items.Add(Write(item));
                    }
                    return items;
            }
            Type t = value.GetType();
            if (t.IsPrimitive)
            {
                return JsonValue.Create(Convert.ToDouble(value));
            }
            if (t.IsValueType)
            {
                JsonArray parts = new JsonArray();
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    parts.Add(Write(f.GetValue(value)));
                }
                return parts;
            }
            return Fields(value);
        }
    }
}
