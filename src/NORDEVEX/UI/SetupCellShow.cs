/*
 * Serializable toggles for a cell reveal: slide, inverted side, scale, fade, and fade on each
 * edge.
 */
using System;

namespace NORDEVEX.UI
{
    [Serializable]
    public struct SetupCellShow
    {
        public bool useSlide;
        public bool inverseSide;
        public bool useScale;
        public bool useFade;
        public bool leftFade;
        public bool rightFade;
        public bool topFade;
        public bool bottomFade;
    }
}
