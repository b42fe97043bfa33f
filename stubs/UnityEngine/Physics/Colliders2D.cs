// Stand-in for Unity 4's 2D colliders: their real world-space shapes (box with rotation and scale, circle with scale,
// polygon paths through the transform) with point, ray and circle tests used by Physics2D. Written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Component
    {
        bool on = true;

        public bool enabled { get { return on; } set { on = value; } }
        internal override bool IsEnabled { get { return on; } }
        public bool isTrigger { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D rb = t.GetComponent<Rigidbody2D>();
                    if (rb != null)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                Vector2 lo, hi;
                Extent(out lo, out hi);
                Bounds b = new Bounds();
                b.SetMinMax(new Vector3(lo.x, lo.y, transform.position.z), new Vector3(hi.x, hi.y, transform.position.z));
                return b;
            }
        }

        public bool OverlapPoint(Vector2 point) { return Contains(point); }

        internal static Vector2 ToWorld(Matrix4x4 m, Vector2 p) { return m.MultiplyPoint3x4(p); }

        // World-space outline(s); circles override the tests instead.
        internal abstract List<Vector2[]> WorldPaths();

        internal virtual void Extent(out Vector2 lo, out Vector2 hi)
        {
            lo = new Vector2(float.MaxValue, float.MaxValue);
            hi = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector2[] path in WorldPaths())
            {
                foreach (Vector2 p in path)
                {
                    lo = new Vector2(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y));
                    hi = new Vector2(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y));
                }
            }
            if (lo.x > hi.x)
            {
                lo = hi = transform.position;
            }
        }

        // Inside by the even-odd rule, or on an edge (Box2D counts the boundary as inside).
        internal virtual bool Contains(Vector2 p)
        {
            bool inside = false;
            foreach (Vector2[] path in WorldPaths())
            {
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    Vector2 a = path[j], b = path[i];
                    if (SegmentDistance(p, a, b) < 1e-5f)
                    {
                        return true;
                    }
                    if ((a.y > p.y) != (b.y > p.y) && p.x < a.x + (p.y - a.y) * (b.x - a.x) / (b.y - a.y))
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }

        // Nearest crossing of the ray (dir normalised) with an edge; a ray starting inside hits at distance 0.
        internal virtual bool Cast(Vector2 origin, Vector2 dir, float max, out float dist, out Vector2 normal)
        {
            dist = 0;
            normal = -dir;
            if (Contains(origin))
            {
                return true;
            }
            bool hit = false;
            dist = max;
            foreach (Vector2[] path in WorldPaths())
            {
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    Vector2 a = path[j], e = path[i] - a, ao = a - origin;
                    float den = Cross(dir, e);
                    if (Math.Abs(den) < 1e-9f)
                    {
                        continue;
                    }
                    float t = Cross(ao, e) / den, s = Cross(ao, dir) / den;
                    if (t >= 0 && t <= dist && s >= 0 && s <= 1)
                    {
                        hit = true;
                        dist = t;
                        normal = new Vector2(e.y, -e.x).normalized;
                        if (Vector2.Dot(normal, dir) > 0)
                        {
                            normal = -normal;
                        }
                    }
                }
            }
            return hit;
        }

        internal virtual bool OverlapsCircle(Vector2 c, float r)
        {
            if (Contains(c))
            {
                return true;
            }
            foreach (Vector2[] path in WorldPaths())
            {
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    if (SegmentDistance(c, path[j], path[i]) <= r)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

        internal static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 e = b - a;
            float len = e.sqrMagnitude;
            float t = len > 0 ? Mathf.Clamp01(Vector2.Dot(p - a, e) / len) : 0;
            return (p - (a + e * t)).magnitude;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public Vector2 center { get; set; }

        internal override List<Vector2[]> WorldPaths()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector2 h = size * 0.5f;
            return new List<Vector2[]>
            {
                new[]
                {
                    ToWorld(m, center + new Vector2(-h.x, -h.y)), ToWorld(m, center + new Vector2(h.x, -h.y)),
                    ToWorld(m, center + new Vector2(h.x, h.y)), ToWorld(m, center + new Vector2(-h.x, h.y))
                }
            };
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        public Vector2 center { get; set; }

        // As in Unity, the radius scales by the larger of the x and y scales.
        void World(out Vector2 c, out float r)
        {
            Vector3 s = transform.lossyScale;
            c = ToWorld(transform.localToWorldMatrix, center);
            r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
        }

        internal override List<Vector2[]> WorldPaths() { return new List<Vector2[]>(); }

        internal override void Extent(out Vector2 lo, out Vector2 hi)
        {
            World(out Vector2 c, out float r);
            lo = c - new Vector2(r, r);
            hi = c + new Vector2(r, r);
        }

        internal override bool Contains(Vector2 p)
        {
            World(out Vector2 c, out float r);
            return (p - c).sqrMagnitude <= r * r;
        }

        internal override bool OverlapsCircle(Vector2 p, float pr)
        {
            World(out Vector2 c, out float r);
            return (p - c).magnitude <= r + pr;
        }

        internal override bool Cast(Vector2 origin, Vector2 dir, float max, out float dist, out Vector2 normal)
        {
            World(out Vector2 c, out float r);
            dist = 0;
            normal = -dir;
            Vector2 oc = origin - c;
            if (oc.sqrMagnitude <= r * r)
            {
                return true;
            }
            float b = Vector2.Dot(oc, dir), disc = b * b - (oc.sqrMagnitude - r * r);
            if (dir.sqrMagnitude == 0 || disc < 0)
            {
                return false;
            }
            dist = -b - (float)Math.Sqrt(disc);
            normal = (origin + dir * dist - c).normalized;
            return dist >= 0 && dist <= max;
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        List<Vector2[]> paths = new List<Vector2[]> { new Vector2[0] };

        public Vector2[] points
        {
            get { return (Vector2[])paths[0].Clone(); }
            set { paths[0] = (Vector2[])value.Clone(); }
        }

        public int pathCount
        {
            get { return paths.Count; }
            set
            {
                while (paths.Count > value) paths.RemoveAt(paths.Count - 1);
                while (paths.Count < value) paths.Add(new Vector2[0]);
            }
        }

        public Vector2[] GetPath(int index) { return (Vector2[])paths[index].Clone(); }
        public void SetPath(int index, Vector2[] points) { paths[index] = (Vector2[])points.Clone(); }

        internal override List<Vector2[]> WorldPaths()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            return paths.ConvertAll(p => Array.ConvertAll(p, v => ToWorld(m, v)));
        }
    }
}
