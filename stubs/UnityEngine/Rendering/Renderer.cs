// Stand-in for Unity 4's Renderer family: materials held, world bounds computed from the mesh, nothing drawn. Written for this project.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool on = true;

        // Local-space bounds given by a component that draws without a MeshFilter mesh (e.g. tk2d sprites).
        internal Func<Bounds> LocalBoundsSource;

        public bool enabled { get { return on; } set { on = value; } }
        internal override bool IsEnabled { get { return on; } }

        public Material sharedMaterial { get; set; }

        // As in Unity, reading .material makes (once) a copy of the shared material that only this renderer uses.
        public Material material
        {
            get
            {
                Material m = sharedMaterial;
                if (m != null && m.owner != this)
                {
                    sharedMaterial = m = (Material)m.CloneObject();
                    m.name = m.name.Replace("(Clone)", "(Instance)");
                    m.owner = this;
                }
                return m;
            }
            set
            {
                sharedMaterial = value;
                if (value != null)
                {
                    value.owner = this;
                }
            }
        }

        public Bounds bounds { get { return WorldBounds(); } }

        internal virtual Bounds WorldBounds()
        {
            if (LocalBoundsSource != null)
            {
                return Transformed(LocalBoundsSource(), transform.localToWorldMatrix);
            }
            MeshFilter f = GetComponent<MeshFilter>();
            Mesh m = f != null ? f.sharedMesh : null;
            if (m == null || m.vertexCount == 0)
            {
                return new Bounds(transform.position, Vector3.zero);
            }
            return Transformed(m.bounds, transform.localToWorldMatrix);
        }

        internal static Bounds Transformed(Bounds local, Matrix4x4 m)
        {
            Vector3 lo = local.min, hi = local.max;
            Bounds b = new Bounds(m.MultiplyPoint3x4(lo), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z)));
            }
            return b;
        }

        // Visible when enabled, active and inside the view of an enabled camera that draws this layer.
        public bool isVisible
        {
            get
            {
                if (!on || !gameObject.activeInHierarchy)
                {
                    return false;
                }
                Bounds b = bounds;
                foreach (Camera cam in Camera.allCameras)
                {
                    if ((cam.cullingMask & (1 << gameObject.layer)) != 0 && cam.Sees(b))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    // Bounds follow the bones: each vertex is placed by the bone it is weighted to (MeshMerger uses one bone per vertex).
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; }

        internal override Bounds WorldBounds()
        {
            Mesh m = sharedMesh;
            if (m == null || m.vertexCount == 0 || bones == null || bones.Length == 0)
            {
                return new Bounds(transform.position, Vector3.zero);
            }
            Vector3[] v = m.RawVertices;
            BoneWeight[] w = m.RawWeights;
            Matrix4x4[] p = m.RawPoses;
            Matrix4x4[] place = new Matrix4x4[bones.Length];
            for (int i = 0; i < bones.Length; i++)
            {
                place[i] = (bones[i] != null ? bones[i].localToWorldMatrix : transform.localToWorldMatrix) * (i < p.Length ? p[i] : Matrix4x4.identity);
            }
            Bounds b = new Bounds(place[w.Length > 0 ? w[0].boneIndex0 : 0].MultiplyPoint3x4(v[0]), Vector3.zero);
            for (int i = 1; i < v.Length; i++)
            {
                b.Encapsulate(place[i < w.Length ? w[i].boneIndex0 : 0].MultiplyPoint3x4(v[i]));
            }
            return b;
        }
    }

    public class SpriteRenderer : Renderer
    {
        Color tint = Color.white;

        public Color color { get { return tint; } set { tint = value; } }
    }
}
