using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// One colour pair per item tier; a tier without an entry has no colour of its own.
    /// </summary>
    [Serializable]
    public class TierScheme
    {
        [Serializable]
        public class TierColor
        {
            public ItemRarity tier;
            public Color colorPrimary = Color.white;
            public Color colorBackground = Color.black;
        }

        public List<TierColor> colors = new List<TierColor>();
    }
}
