// Stand-in for the studio's Scaffolding framework: LineFilter, cleaning a drawn stroke before it is meshed. Written for this project.
using System.Collections.Generic;
using UnityEngine;

namespace Scaffolding.Geometry
{
    public static class LineFilter
    {
        // Full width and height of the allowed area, centred on the origin; zero means no clamp.
        public static Vector2 ClampedLineBounds;

        // Clamps every point into ClampedLineBounds, keeps only points farther than minDistance from
        // the last kept one, and drops trailing points that come back within minDistance of the first.
        public static List<Vector2> Filter(List<Vector2> points, float minDistance = 0.01f)
        {
            List<Vector2> result = new List<Vector2>(points.Count);
            float hx = ClampedLineBounds.x / 2f, hy = ClampedLineBounds.y / 2f;
            foreach (Vector2 p in points)
            {
                Vector2 q = p;
                if (hx > 0f && hy > 0f)
                {
                    q.x = Mathf.Clamp(q.x, -hx, hx);
                    q.y = Mathf.Clamp(q.y, -hy, hy);
                }
                if (result.Count == 0 || Vector2.Distance(result[result.Count - 1], q) > minDistance)
                {
                    result.Add(q);
                }
            }
            while (result.Count > 3 && Vector2.Distance(result[result.Count - 1], result[0]) <= minDistance)
            {
                result.RemoveAt(result.Count - 1);
            }
            return result;
        }
    }
}
