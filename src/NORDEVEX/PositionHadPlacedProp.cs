/*
 * Records a placed prop by its name, its position and the radius it occupies.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct PositionHadPlacedProp
    {
        public Vector3 position;
        public float radius;
        public string propName;
    }
}
