/*
 * Maps a screenshot resolution to the ResolutionMode with the nearest aspect ratio. GetRatio gives
 * each mode's long-over-short ratio, and GetResolutionMode picks the mode with the smallest
 * difference. For example, 1280x1024 gives 1.25, which matches Res_5_4.
 */
using UnityEngine;

namespace NORDEVEX
{
    public static class ResolutionUtility
    {
        /// <summary>
        /// The mode whose aspect ratio (long side over short side) is nearest to the resolution's.
        /// </summary>
        public static ResolutionMode GetResolutionMode(ScreenshotResolution resolution)
        {
            float longSide = Mathf.Max(resolution.m_Width, resolution.m_Height);
            // The short side is at least 1, so a zero dimension never divides by zero. For
            // example, 1920x0 gives a ratio of 1920.
            float shortSide = Mathf.Max(1, Mathf.Min(resolution.m_Width, resolution.m_Height));
            float ratio = longSide / shortSide;

            ResolutionMode best = ResolutionMode.Res_16_9;
            float bestDelta = float.MaxValue;
            foreach (ResolutionMode mode in System.Enum.GetValues(typeof(ResolutionMode)))
            {
                float delta = Mathf.Abs(GetRatio(mode) - ratio);
                // Because the comparison is strict, ties keep the earlier mode in enum order.
                if (delta < bestDelta)
                {
                    bestDelta = delta;
                    best = mode;
                }
            }
            return best;
        }

        public static float GetRatio(ResolutionMode mode)
        {
            switch (mode)
            {
                case ResolutionMode.Res_16_10: return 16f / 10f;
                case ResolutionMode.Res_4_3: return 4f / 3f;
                case ResolutionMode.Res_5_3: return 5f / 3f;
                case ResolutionMode.Res_5_4: return 5f / 4f;
                // Res_16_9 and any mode without a case both give 16/9.
                default: return 16f / 9f;
            }
        }
    }
}
