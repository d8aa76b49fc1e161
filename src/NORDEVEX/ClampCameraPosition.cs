/*
 * Serializable camera clamp settings: a default height plus six limits, each a bool that turns it
 * on paired with a float bound.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct ClampCameraPosition
    {
        public float defaultHeight;
        public bool limitLeft;
        public float left;
        public bool limitRight;
        public float right;
        public bool limitUp;
        public float up;
        public bool limitDown;
        public float down;
        public bool limitTop;
        public float top;
        public bool limitBottom;
        public float bottom;
    }
}
