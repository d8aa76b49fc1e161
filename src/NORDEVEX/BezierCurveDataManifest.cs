/*
 * Computes the two inner control points of a cubic Bezier path from start to end, using a per-type
 * configuration asset. TryGetP2P3 returns false when no configuration matches the type. Only
 * CurveFromAir produces non-zero points, and any other matching type returns true with both points
 * at zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [CreateAssetMenu(menuName = "Database/BezierCurveDataManifest")]
    public class BezierCurveDataManifest : ScriptableObject
    {
        public List<BezierCurveData> _bezierCurveDatas;

        public bool TryGetP2P3(BezierCurveType type, Vector3 startPos, Vector3 endPos, out Vector3 _p2,
            out Vector3 _p3)
        {
            // init result
            _p2 = Vector3.zero;
            _p3 = Vector3.zero;
            // Find data
            var data = _bezierCurveDatas.Find(x => x.curveType == type);
            if (data != null)
            {
                switch (data.curveType)
                {
                    case BezierCurveType.CurveFromAir:
                        // Random P2
                        // Calculate position of P2
                        float angleAxis = data.GetRandomAngleAxis();
                        float distance = UnityEngine.Random.Range(data.distanceP2MinMax.x, data.distanceP2MinMax.y);
                        Vector3 differenceVector = Vector3.Normalize(endPos - startPos);
                        // Spins world up about the start-to-end axis by the random angle, so P2
                        // leans to a random side of the path.
                        Vector3 posBackForward = Quaternion.AngleAxis(angleAxis, differenceVector) * Vector3.up.normalized;

                        if (data.isP2Back)
                        {
                            float angleBack = UnityEngine.Random.Range(data.angleBackMinMax.x, data.angleBackMinMax.y);
                            // A negative angleBack bends P2 toward the end instead of behind the
                            // start. For example, -45 becomes 45 with target +direction, giving a
                            // half-way slerp, and any magnitude of 90 or more reaches the target
                            // fully.
                            float eulerZ = 1f;
                            if (angleBack < 0)
                            {
                                angleBack = -angleBack;
                                eulerZ = -1f;
                            }

                            posBackForward = Vector3.Slerp(posBackForward, -differenceVector * eulerZ,
                                Mathf.Clamp01(angleBack / 90f));
                        }

                        // Calculate p2, p3
                        _p2 = startPos + posBackForward * distance;
                        // P3 sits at the midpoint between P2 and the end point.
                        _p3 = (_p2 + endPos) / 2f;
                        break;
                }

                return true;
            }

            return false;
        }
    }
}
