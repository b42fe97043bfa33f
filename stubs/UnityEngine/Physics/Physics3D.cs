// Stand-in for Unity 4's 3D colliders and Physics.Raycast: exact ray tests against boxes (with rotation and scale)
// and mesh triangles in world space. As in PhysX, a ray starting inside a collider does not hit it. Written for this project.
using System;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public abstract class Collider : Component
    {
        bool on = true;

        public bool enabled { get { return on; } set { on = value; } }
        internal override bool IsEnabled { get { return on; } }
        public bool isTrigger { get; set; }
        public Bounds bounds { get { return WorldBounds(); } }

        internal abstract Bounds WorldBounds();

        // Distance along the (normalised) ray to the first entry into the shape, with the surface normal there.
        internal abstract bool Cast(Ray ray, out float dist, out Vector3 normal);

        internal static Vector3 ToWorldNormal(Matrix4x4 worldToLocal, Vector3 n)
        {
            return new Vector3(
                worldToLocal.m00 * n.x + worldToLocal.m10 * n.y + worldToLocal.m20 * n.z,
                worldToLocal.m01 * n.x + worldToLocal.m11 * n.y + worldToLocal.m21 * n.z,
                worldToLocal.m02 * n.x + worldToLocal.m12 * n.y + worldToLocal.m22 * n.z).normalized;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds WorldBounds() { return Renderer.Transformed(new Bounds(center, size), transform.localToWorldMatrix); }

        // Slab test in the box's local space; the affine map keeps the ray parameter, so it is the world distance.
        internal override bool Cast(Ray ray, out float dist, out Vector3 normal)
        {
            Matrix4x4 w2l = transform.worldToLocalMatrix;
            Vector3 o = w2l.MultiplyPoint3x4(ray.origin), d = w2l.MultiplyVector(ray.direction);
            Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
            float near = float.MinValue, far = float.MaxValue;
            int axis = 0;
            dist = 0;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (Math.Min(t1, t2) > near)
                {
                    near = Math.Min(t1, t2);
                    axis = i;
                }
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near < 0 || near > far)
            {
                return false;
            }
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0 ? -1 : 1;
            dist = near;
            normal = ToWorldNormal(w2l, n);
            return true;
        }
    }

    public sealed class MeshCollider : Collider
    {
        Mesh mesh;

        // Takes the object's MeshFilter mesh unless one is given, as Unity does when the collider is added.
        public Mesh sharedMesh
        {
            get
            {
                if (mesh == null)
                {
                    MeshFilter f = GetComponent<MeshFilter>();
                    mesh = f != null ? f.sharedMesh : null;
                }
                return mesh;
            }
            set { mesh = value; }
        }

        internal override Bounds WorldBounds()
        {
            return sharedMesh != null ? Renderer.Transformed(sharedMesh.bounds, transform.localToWorldMatrix) : new Bounds(transform.position, Vector3.zero);
        }

        // Moller-Trumbore against every triangle, both faces.
        internal override bool Cast(Ray ray, out float dist, out Vector3 normal)
        {
            dist = float.MaxValue;
            normal = Vector3.zero;
            if (sharedMesh == null)
            {
                return false;
            }
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3[] v = Array.ConvertAll(sharedMesh.RawVertices, p => m.MultiplyPoint3x4(p));
            int[] tris = sharedMesh.triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-9f)
                {
                    continue;
                }
                Vector3 s = ray.origin - a, q = Vector3.Cross(s, e1);
                float u = Vector3.Dot(s, p) / det, w = Vector3.Dot(ray.direction, q) / det, t = Vector3.Dot(e2, q) / det;
                if (u >= 0 && w >= 0 && u + w <= 1 && t >= 0 && t < dist)
                {
                    dist = t;
                    normal = Vector3.Cross(e1, e2).normalized;
                    // Unity's raycasts skip mesh triangles that face away from the ray. Here
                    // either face is hit, and the normal is turned toward the ray instead.
                    if (Vector3.Dot(normal, ray.direction) > 0)
                    {
                        normal = -normal;
                    }
                }
            }
            return dist < float.MaxValue;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out RaycastHit hit, distance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hit, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hit = new RaycastHit();
            float best = distance;
            foreach (Component c in Engine.SceneComponents())
            {
                if (c is Collider col && col.enabled && col.gameObject.activeInHierarchy && (layerMask & (1 << col.gameObject.layer)) != 0
                    && col.Cast(ray, out float d, out Vector3 n) && d <= best)
                {
                    best = d;
                    hit = new RaycastHit { collider = col, point = ray.GetPoint(d), normal = n, distance = d };
                }
            }
            return hit.collider != null;
        }
    }
}
