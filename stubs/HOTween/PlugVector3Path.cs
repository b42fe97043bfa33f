// Stand-in for HOTween's PlugVector3Path: moves a Vector3 along a Catmull-Rom curve through the given
// points at even speed, eased by its own EaseType. The path starts from the tweened value. Written for this project.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Holoville.HOTween.Plugins
{
    public class PlugVector3Path
    {
        const int Samples = 16;
        internal readonly EaseType Ease;
        readonly Vector3[] _points;
        Vector3[] _knots;
        float[] _lengths;

        public PlugVector3Path(Vector3[] path, EaseType easeType, PathType pathType)
        {
            _points = path;
            Ease = easeType;
        }

        internal float Length
        {
            get { return _lengths[_lengths.Length - 1]; }
        }

        // A copy whose path begins at start (added unless the first point is already there).
        internal PlugVector3Path From(Vector3 start)
        {
            List<Vector3> pts = new List<Vector3>(_points);
            if ((pts[0] - start).sqrMagnitude > 1e-8f)
            {
                pts.Insert(0, start);
            }
            pts.Insert(0, pts[0]);
            pts.Add(pts[pts.Count - 1]);
            PlugVector3Path p = new PlugVector3Path(_points, Ease, PathType.Curved);
            p._knots = pts.ToArray();
            int n = (p._knots.Length - 3) * Samples;
            p._lengths = new float[n + 1];
            Vector3 prev = p.Point(0);
            for (int i = 1; i <= n; i++)
            {
                Vector3 cur = p.Point((float)i / Samples);
                p._lengths[i] = p._lengths[i - 1] + (cur - prev).magnitude;
                prev = cur;
            }
            return p;
        }

        internal Vector3 At(float f)
        {
            float d = f * Length;
            int i = Array.BinarySearch(_lengths, d);
            if (i < 0)
            {
                i = ~i - 1;
            }
            i = Math.Clamp(i, 0, _lengths.Length - 2);
            float seg = _lengths[i + 1] - _lengths[i];
            float u = seg > 0 ? (d - _lengths[i]) / seg : 0;
            return Point((i + u) / Samples);
        }

        // u runs over the segments: integer part picks the segment, fraction the place inside it.
        Vector3 Point(float u)
        {
            int s = Math.Min((int)u, _knots.Length - 4);
            float t = u - s;
            Vector3 p0 = _knots[s], p1 = _knots[s + 1], p2 = _knots[s + 2], p3 = _knots[s + 3];
            return 0.5f * (2 * p1 + (p2 - p0) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * (t * t)
                + (3 * p1 - p0 - 3 * p2 + p3) * (t * t * t));
        }
    }
}
