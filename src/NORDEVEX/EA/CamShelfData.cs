/*
 * Serializable camera values for one ShelfType: a Vector2 FOV offset and an up angle.
 */
using System;
using UnityEngine;

namespace NORDEVEX.EA
{
    [Serializable]
    public struct CamShelfData
    {
        public ShelfType type;
        public Vector2     offsetFOV;
        public float       angleUp;
    }
}
