using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// One line of a tooltip as TooltipBuilder makes it. left is the text shown; right holds the
    /// value alone, or for scaling lines the tiered damage or block as JSON. A spacer's height is
    /// padding.top.
    /// </summary>
    public class UILine
    {
        public string left;
        public string right;
        public UILineStyle lineStyle;
        public RectOffset padding = new RectOffset();
    }
}
