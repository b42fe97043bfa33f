// Stand-in for Unity 4's Mesh: holds vertex data; bounds and normals computed for real. Written for this project.
using System;

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0;
        public float weight0;
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Color[] cols = new Color[0];
        int[] tris = new int[0];
        BoneWeight[] weights = new BoneWeight[0];
        Matrix4x4[] poses = new Matrix4x4[0];

        // The MeshFilter that made this mesh its own (by instancing or assignment through .mesh).
        internal MeshFilter owner;

        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set
            {
                if (Array.Exists(tris, i => i >= value.Length))
                {
                    Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                    return;
                }
                verts = (Vector3[])value.Clone();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])norms.Clone(); }
            set { norms = (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvs.Clone(); }
            set { uvs = (Vector2[])value.Clone(); }
        }

        public Color[] colors
        {
            get { return (Color[])cols.Clone(); }
            set { cols = (Color[])value.Clone(); }
        }

        public BoneWeight[] boneWeights
        {
            get { return (BoneWeight[])weights.Clone(); }
            set { weights = (BoneWeight[])value.Clone(); }
        }

        public Matrix4x4[] bindposes
        {
            get { return (Matrix4x4[])poses.Clone(); }
            set { poses = (Matrix4x4[])value.Clone(); }
        }

        // As in Unity, indices must refer to existing vertices, and assigning them recalculates the bounds.
        public int[] triangles
        {
            get { return (int[])tris.Clone(); }
            set
            {
                if (value.Length % 3 != 0 || Array.Exists(value, i => i < 0 || i >= verts.Length))
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
                tris = (int[])value.Clone();
                RecalculateBounds();
            }
        }

        public int vertexCount { get { return verts.Length; } }

        internal Vector3[] RawVertices { get { return verts; } }
        internal BoneWeight[] RawWeights { get { return weights; } }
        internal Matrix4x4[] RawPoses { get { return poses; } }

        public void Clear()
        {
            verts = new Vector3[0];
            norms = new Vector3[0];
            uvs = new Vector2[0];
            cols = new Color[0];
            tris = new int[0];
            weights = new BoneWeight[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        // Each vertex gets the normalised sum of the (area-weighted) normals of the triangles using it.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = verts[tris[i]], b = verts[tris[i + 1]], c = verts[tris[i + 2]];
                Vector3 f = Vector3.Cross(b - a, c - a);
                n[tris[i]] += f;
                n[tris[i + 1]] += f;
                n[tris[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            norms = n;
        }

        protected internal override Object CloneObject()
        {
            Mesh m = (Mesh)base.CloneObject();
            m.verts = (Vector3[])verts.Clone();
            m.norms = (Vector3[])norms.Clone();
            m.uvs = (Vector2[])uvs.Clone();
            m.cols = (Color[])cols.Clone();
            m.tris = (int[])tris.Clone();
            m.weights = (BoneWeight[])weights.Clone();
            m.poses = (Matrix4x4[])poses.Clone();
            m.owner = null;
            return m;
        }
    }
}
