using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// The tier colours of the UI: tier names in text, grid cells under an item, shop item VFX,
    /// and the dissolve colour of items consumed by a combine. Loaded from "TierColorSchemes".
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Color Scheme Collection")]
    public class ColorSchemeCollection : ScriptableObject
    {
        [Serializable]
        public class CombineColor
        {
            public ItemRarity tier;
            public Color color = Color.white;
        }

        public TierScheme textSchemes = new TierScheme();
        public TierScheme cellSchemes = new TierScheme();
        public TierScheme vfxItem3DSchemes = new TierScheme();
        public List<CombineColor> combineColor = new List<CombineColor>();
    }
}
