/*
 * A spin about the Y axis, stored as the current y value and a speed.
 */
using Unity.Entities;
using UnityEngine;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct SpinningYComponent : IComponentData
    {
        public float y;
        public float speed;
    }
}
