// Stand-in for Dreamteck.Splines (Dreamteck Splines): SplineComputer evaluated along its points (by type), Node, SplineFollower.
using System;
using UnityEngine;

namespace Dreamteck.Splines
{
    public class Spline
    {
        public enum Type { CatmullRom, BSpline, Bezier, Linear }
    }

    [Serializable]
    public struct SplinePoint
    {
        public Vector3 position, normal, tangent, tangent2;   // tangent: handle before the point, tangent2: after (Bezier)
        public float size;
        public Color color;
    }

    public struct SplineSample
    {
        public Vector3 position, up, forward;
        public double percent;
    }

    public class Node : MonoBehaviour { }

    // The points are kept in the computer's local space, so they move with its Transform. A percent is spread evenly
    // over the segments between points, as Dreamteck's Evaluate does (not by distance).
    public class SplineComputer : MonoBehaviour
    {
        public enum UpdateMode { Update, FixedUpdate, LateUpdate, AllUpdate, None }

        [Serializable]
        public class NodeLink
        {
            public Node node;
            public int pointIndex;
        }

        public UpdateMode updateMode;
        public Spline.Type type = Spline.Type.CatmullRom;
        [SerializeField] SplinePoint[] points = new SplinePoint[0];
        [SerializeField] NodeLink[] nodes = new NodeLink[0];

        /// <summary>
        /// The body is empty here because Evaluate and EvaluatePosition read the points directly on
        /// every call, whereas Dreamteck rebuilds the computer's cached samples and updates its
        /// users.
        /// </summary>
        public void RebuildImmediate(bool calculateSamples = true, bool forceUpdateAll = false) { }

        public SplinePoint GetPoint(int pointIndex)
        {
            var p = points[pointIndex];
            p.position = transform.TransformPoint(p.position);
            p.tangent = transform.TransformPoint(p.tangent);
            p.tangent2 = transform.TransformPoint(p.tangent2);
            p.normal = transform.TransformDirection(Up(p));
            return p;
        }

        public Node GetNode(int pointIndex)
        {
            foreach (var link in nodes)
                if (link != null && link.pointIndex == pointIndex) return link.node;
            return null;
        }

        public Vector3 EvaluatePosition(double percent) => transform.TransformPoint(Local(percent));

        public SplineSample Evaluate(double percent)
        {
            percent = Math.Clamp(percent, 0.0, 1.0);
            const double d = 1e-4;
            var dir = Local(Math.Min(1.0, percent + d)) - Local(Math.Max(0.0, percent - d));
            var up = Vector3.up;
            if (points.Length > 0)
            {
                Segment(percent, out int i, out float t);
                up = Vector3.Lerp(Up(points[i]), Up(points[Math.Min(i + 1, points.Length - 1)]), t);
            }
            return new SplineSample
            {
                position = transform.TransformPoint(Local(percent)),
                forward = transform.TransformDirection(dir).normalized,
                up = transform.TransformDirection(up).normalized,
                percent = percent
            };
        }

        static Vector3 Up(SplinePoint p) => p.normal == Vector3.zero ? Vector3.up : p.normal;

        void Segment(double percent, out int i, out float t)
        {
            double f = Math.Clamp(percent, 0.0, 1.0) * Math.Max(points.Length - 1, 0);
            i = Math.Min((int)f, Math.Max(points.Length - 2, 0));
            t = (float)(f - i);
        }

        Vector3 Local(double percent)
        {
            int n = points.Length;
            if (n == 0) return Vector3.zero;
            if (n == 1) return points[0].position;
            Segment(percent, out int i, out float t);
            Vector3 p1 = points[i].position, p2 = points[i + 1].position;
            Vector3 p0 = i > 0 ? points[i - 1].position : p1, p3 = i + 2 < n ? points[i + 2].position : p2;
            float t2 = t * t, t3 = t2 * t;
            switch (type)
            {
                case Spline.Type.Linear: return Vector3.Lerp(p1, p2, t);
                case Spline.Type.Bezier:
                {
                    float u = 1f - t;
                    return p1 * (u * u * u) + points[i].tangent2 * (3f * u * u * t) + points[i + 1].tangent * (3f * u * t2) + p2 * t3;
                }
                case Spline.Type.BSpline:
                    return (p0 * (-t3 + 3f * t2 - 3f * t + 1f) + p1 * (3f * t3 - 6f * t2 + 4f) + p2 * (-3f * t3 + 3f * t2 + 3f * t + 1f) + p3 * t3) / 6f;
                default:
                    return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
            }
        }
    }

    // Follows its spline as SetPercent moves it: its Transform takes the sample's position and rotation.
    public class SplineFollower : MonoBehaviour
    {
        [SerializeField] SplineComputer _spline;
        [NonSerialized] SplineSample _result;

        public SplineComputer spline { get => _spline; set => _spline = value; }
        public SplineSample result => _result;

        /// <summary>
        /// checkTriggers and handleJunctions are ignored in this stub, so no trigger or junction is
        /// handled, unlike Dreamteck's SetPercent, which can invoke triggers crossed on the way.
        /// </summary>
        public void SetPercent(double percent, bool checkTriggers = false, bool handleJunctions = false)
        {
            if (_spline == null) return;
            _result = _spline.Evaluate(percent);
            transform.position = _result.position;
            if (_result.forward != Vector3.zero) transform.rotation = Quaternion.LookRotation(_result.forward, _result.up);
        }
    }
}
