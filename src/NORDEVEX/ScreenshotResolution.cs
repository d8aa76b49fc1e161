using System;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A screen size kept in the settings as JSON. In portrait the shorter side is the width.
    /// </summary>
    [Serializable]
    public class ScreenshotResolution
    {
        public int m_Width;
        public int m_Height;
        public int m_refreshRate;

        public ScreenshotResolution(int width, int height, bool isPortrait, int refreshRate = 0)
        {
            m_Width = isPortrait ? Mathf.Min(width, height) : width;
            m_Height = isPortrait ? Mathf.Max(width, height) : height;
            m_refreshRate = refreshRate;
        }

        public ScreenshotResolution(Resolution resolution, bool isPortrait)
            : this(resolution.width, resolution.height, isPortrait, resolution.refreshRate)
        {
        }

        public override string ToString()
        {
            return $"{m_Width} x {m_Height}";
        }
    }
}
