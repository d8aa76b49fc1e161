/*
 * Tween from one value to another over a duration, with elapsed time and a display-frame flag.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct DisplayFrameTweenComponent : IComponentData
    {
        public float from;
        public float to;
        public float duration;
        public float time;
        public bool isDisplayFrame;
    }
}
