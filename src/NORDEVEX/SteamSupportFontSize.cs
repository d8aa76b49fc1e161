/*
 * Serializable font size paired with a list of TextMeshProUGUI texts.
 */
using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    [Serializable]
    public struct SteamSupportFontSize
    {
        public float fontSize;
        public List<TMPro.TextMeshProUGUI> texts;
    }
}
