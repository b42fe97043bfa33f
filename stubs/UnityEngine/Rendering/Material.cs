// Stand-in for Unity 4's Material and Shader: named shaders, property values held (nothing drawn). Written for this project.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<string, object> props = new Dictionary<string, object>();

        // The renderer that made this material its own (by instancing or assignment through .material).
        internal Renderer owner;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            props = new Dictionary<string, object>(source.props);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public Vector2 mainTextureOffset
        {
            get { return Get("_MainTex_Offset", Vector2.zero); }
            set { props["_MainTex_Offset"] = value; }
        }

        public Vector2 mainTextureScale
        {
            get { return Get("_MainTex_Scale", Vector2.one); }
            set { props["_MainTex_Scale"] = value; }
        }

        T Get<T>(string key, T fallback) { return props.TryGetValue(key, out object v) && v is T t ? t : fallback; }

        public bool HasProperty(string name) { return props.ContainsKey(name); }
        public void SetColor(string name, Color value) { props[name] = value; }
        public Color GetColor(string name) { return Get(name, new Color(0, 0, 0, 0)); }
        public void SetFloat(string name, float value) { props[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetVector(string name, Vector4 value) { props[name] = value; }
        public Vector4 GetVector(string name) { return Get(name, new Vector4()); }
        public void SetTexture(string name, Texture value) { props[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }

        protected internal override Object CloneObject()
        {
            Material m = (Material)base.CloneObject();
            m.props = new Dictionary<string, object>(props);
            m.owner = null;
            return m;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

        Shader(string name)
        {
            this.name = name;
        }

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader s))
            {
                s = new Shader(name);
                shaders[name] = s;
            }
            return s;
        }

        internal static void Clear()
        {
            shaders.Clear();
            globals.Clear();
        }

        public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
        public static float GetGlobalFloat(string name) { return globals.TryGetValue(name, out object v) && v is float f ? f : 0f; }
        public static void SetGlobalTexture(string name, Texture value) { globals[name] = value; }
        public static Texture GetGlobalTexture(string name) { return globals.TryGetValue(name, out object v) ? v as Texture : null; }
    }
}
