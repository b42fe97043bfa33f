// Stand-in for Unity 4's Resources, reading src/Resources: "X.txt" is a TextAsset, "X.prefab.json" a prefab
// template (not in the scene, never awakes), "X.audio.txt" an AudioClip placeholder (first line: length in
// seconds), "X.asset.json" a ScriptableObject ({"type":..,"fields":{..}}). Written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] Kinds = { ".prefab.json", ".asset.json", ".audio.txt", ".txt" };
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            foreach (string kind in Kinds)
            {
                string file = FindFile(Path.Combine(Root, path + kind));
                Object asset = file == null ? null : LoadFile(file);
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
                {
                    asset = go.GetComponent(type);
                }
                if (asset != null && type.IsInstanceOfType(asset))
                {
                    return asset;
                }
            }
            return null;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static Object[] LoadAll(string path, Type type)
        {
            List<Object> found = new List<Object>();
            string dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
            {
                string[] files = Directory.GetFiles(dir);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    Object asset = LoadFile(file);
                    if (asset != null && type.IsInstanceOfType(asset))
                    {
                        found.Add(asset);
                    }
                }
            }
            return found.ToArray();
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o);
        }

        /// <summary>
        /// Frees nothing and hands back an already finished operation, whereas Unity unloads
        /// unreferenced assets in the background; loaded assets stay cached here until Clear.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }

        internal static void Clear() { loaded.Clear(); }

        static string FindFile(string full)
        {
            string dir = Path.GetDirectoryName(full);
            if (File.Exists(full) || !Directory.Exists(dir))
            {
                return File.Exists(full) ? full : null;
            }
            string name = Path.GetFileName(full);
            return Array.Find(Directory.GetFiles(dir), f => string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase));
        }

        static Object LoadFile(string file)
        {
            if (loaded.TryGetValue(file, out Object cached))
            {
                return cached;
            }
            string fileName = Path.GetFileName(file);
            string kind = Array.Find(Kinds, k => fileName.EndsWith(k, StringComparison.OrdinalIgnoreCase));
            if (kind == null)
            {
                return null;
            }
            string name = fileName.Substring(0, fileName.Length - kind.Length);
            string text = File.ReadAllText(file);
            Object asset;
            if (kind == ".txt")
            {
                asset = new TextAsset(name, text);
            }
            else if (kind == ".audio.txt")
            {
                asset = new AudioClip(name, float.Parse(text.Split('\n')[0].Trim(), CultureInfo.InvariantCulture));
            }
            else
            {
                using (JsonDocument doc = JsonDocument.Parse(text))
                {
                    asset = kind == ".asset.json" ? BuildAsset(doc.RootElement, name) : BuildPrefab(doc.RootElement, name);
                }
            }
            loaded[file] = asset;
            return asset;
        }

        static Object BuildAsset(JsonElement e, string name)
        {
            Object asset = ScriptableObject.CreateInstance(FindType(e.GetProperty("type").GetString()));
            asset.name = name;
            if (e.TryGetProperty("fields", out JsonElement fields))
            {
                Populate(asset, fields, null);
            }
            return asset;
        }

        static GameObject BuildPrefab(JsonElement e, string fileName)
        {
            List<KeyValuePair<Component, JsonElement>> fields = new List<KeyValuePair<Component, JsonElement>>();
            GameObject root = BuildNode(e, null, fileName, fields);
            foreach (KeyValuePair<Component, JsonElement> pair in fields)
            {
                Populate(pair.Key, pair.Value, root);
            }
            return root;
        }

        static GameObject BuildNode(JsonElement e, Transform parent, string defaultName, List<KeyValuePair<Component, JsonElement>> fields)
        {
            GameObject go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : defaultName, true);
            if (parent != null)
            {
                go.transform.Attach(parent);
            }
            foreach (JsonProperty p in e.EnumerateObject())
            {
                switch (p.Name)
                {
                    case "active":
                        go.activeSelfValue = p.Value.GetBoolean();
                        break;
                    case "tag":
                        go.tag = p.Value.GetString();
                        break;
                    case "layer":
                        go.layer = p.Value.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(p.Value.GetString()) : p.Value.GetInt32();
                        break;
                    case "position":
                        go.transform.localPosition = (Vector3)Convert(p.Value, typeof(Vector3), null);
                        break;
                    case "rotation":
                        go.transform.localRotation = Quaternion.Euler((Vector3)Convert(p.Value, typeof(Vector3), null));
                        break;
                    case "scale":
                        go.transform.localScale = (Vector3)Convert(p.Value, typeof(Vector3), null);
                        break;
                    case "components":
                        foreach (JsonElement c in p.Value.EnumerateArray())
                        {
                            Type type = FindType(c.GetProperty("type").GetString());
                            Component component = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
                            if (c.TryGetProperty("fields", out JsonElement f))
                            {
                                fields.Add(new KeyValuePair<Component, JsonElement>(component, f));
                            }
                        }
                        break;
                    case "children":
                        foreach (JsonElement child in p.Value.EnumerateArray())
                        {
                            BuildNode(child, go.transform, "GameObject", fields);
                        }
                        break;
                }
            }
            return go;
        }

        static Type FindType(string name)
        {
            if (!types.TryGetValue(name, out Type found))
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] all;
                    try
                    {
                        all = a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        all = Array.FindAll(ex.Types, x => x != null);
                    }
                    foreach (Type t in all)
                    {
                        if (t.FullName == name || (t.Name == name && found == null))
                        {
                            found = t;
                        }
                    }
                }
                types[name] = found ?? throw new TypeLoadException("Resources: no type named " + name);
            }
            return found;
        }

        // Sets fields (any access) or settable properties by name from a JSON object.
        static void Populate(object target, JsonElement fields, GameObject prefabRoot)
        {
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                FieldInfo field = null;
                PropertyInfo property = null;
                // Fields of any access and settable properties are matched by name up the base
                // types, whereas Unity's serializer fills only public or SerializeField fields and
                // never properties.
                for (Type t = target.GetType(); t != null && field == null && property == null; t = t.BaseType)
                {
                    BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    field = t.GetField(p.Name, flags);
                    property = field == null ? t.GetProperty(p.Name, flags) : null;
                }
                if (field != null)
                {
                    field.SetValue(target, Convert(p.Value, field.FieldType, prefabRoot));
                }
                else if (property != null && property.CanWrite)
                {
                    property.SetValue(target, Convert(p.Value, property.PropertyType, prefabRoot));
                }
                else
                {
                    // An unknown name throws here, whereas Unity's deserializer quietly drops
                    // serialized data for fields the class no longer has.
                    throw new MissingMemberException(target.GetType().Name, p.Name);
                }
            }
        }

        static object Convert(JsonElement e, Type t, GameObject prefabRoot)
        {
            if (e.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            if (t == typeof(string))
            {
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            }
            if (t == typeof(bool))
            {
                return e.GetBoolean();
            }
            if (t.IsEnum)
            {
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
            }
            if (t.IsPrimitive)
            {
                return System.Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t) && e.ValueKind == JsonValueKind.String)
            {
                return Reference(e.GetString(), t, prefabRoot);
            }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type item = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                List<object> items = new List<object>();
                foreach (JsonElement x in e.EnumerateArray())
                {
                    items.Add(Convert(x, item, prefabRoot));
                }
                IList list = t.IsArray ? Array.CreateInstance(item, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                {
                    if (t.IsArray)
                    {
                        list[i] = items[i];
                    }
                    else
                    {
                        list.Add(items[i]);
                    }
                }
                return list;
            }
            object value = typeof(ScriptableObject).IsAssignableFrom(t) ? ScriptableObject.CreateInstance(t) : Activator.CreateInstance(t, true);
            if (e.ValueKind == JsonValueKind.Array)
            {
                // [x, y, z] / [r, g, b(, a)]: the struct's public fields in order; a colour's alpha defaults to 1.
                FieldInfo[] parts = t.GetFields(BindingFlags.Instance | BindingFlags.Public);
                if (value is Color)
                {
                    value = Color.white;
                }
                int i = 0;
                foreach (JsonElement x in e.EnumerateArray())
                {
                    parts[i].SetValue(value, Convert(x, parts[i].FieldType, prefabRoot));
                    i++;
                }
                return value;
            }
            Populate(value, e, prefabRoot);
            return value;
        }

        // A string naming an object: a path inside the prefab being built ("." is its root), else a resource path.
        static Object Reference(string path, Type t, GameObject prefabRoot)
        {
            Transform inPrefab = prefabRoot == null ? null : path == "." ? prefabRoot.transform : prefabRoot.transform.Find(path);
            if (inPrefab != null)
            {
                return t == typeof(GameObject) ? inPrefab.gameObject : t == typeof(Transform) ? inPrefab : (Object)inPrefab.GetComponent(t);
            }
            return Load(path, t);
        }
    }
}
