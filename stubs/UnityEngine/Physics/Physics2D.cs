// Stand-in for Unity 4's Physics2D queries, tested against the enabled 2D colliders of active scene objects in
// their real world shapes. Hits at equal distance list the lowest z first (as Unity's point queries), then the oldest
// collider. Written for this project.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;

        public static bool raycastsHitTriggers { get; set; } = true;

        internal static void Clear() { raycastsHitTriggers = true; }

        static List<Collider2D> Colliders(int layerMask)
        {
            List<Collider2D> found = new List<Collider2D>();
            foreach (Component c in Engine.SceneComponents())
            {
                if (c is Collider2D col && col.enabled && (layerMask & (1 << col.gameObject.layer)) != 0 && col.gameObject.activeInHierarchy)
                {
                    found.Add(col);
                }
            }
            return found;
        }

        // A zero direction asks which colliders hold the origin (distance 0), as in Unity.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D col in Colliders(layerMask))
            {
                if ((raycastsHitTriggers || !col.isTrigger) && col.Cast(origin, dir, distance, out float d, out Vector2 n))
                {
                    hits.Add(new RaycastHit2D
                    {
                        collider = col,
                        point = origin + dir * d,
                        normal = n,
                        distance = d,
                        fraction = float.IsInfinity(distance) || distance <= 0 ? 0 : d / distance
                    });
                }
            }
            return hits.OrderBy(h => h.distance).ThenBy(h => h.collider.transform.position.z).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D[] all = RaycastAll(origin, direction, distance, layerMask);
            return all.Length > 0 ? all[0] : new RaycastHit2D();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Colliders(layerMask).FindAll(c => c.OverlapsCircle(point, radius)).ToArray();
        }
    }
}
