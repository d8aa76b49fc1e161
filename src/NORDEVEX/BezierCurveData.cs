using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Ranges BezierCurveDataManifest draws a curve's P2 from: the spin of P2 around the
    /// start-to-end direction (degrees), its distance from the start, and, when isP2Back, how far
    /// it bends back (degrees).
    /// </summary>
    [Serializable]
    public class BezierCurveData
    {
        public BezierCurveType curveType;
        public Vector2 angleAxisMinMax;
        public Vector2 distanceP2MinMax;
        public bool isP2Back;
        public Vector2 angleBackMinMax;

        public float GetRandomAngleAxis()
        {
            return UnityEngine.Random.Range(angleAxisMinMax.x, angleAxisMinMax.y);
        }
    }
}
