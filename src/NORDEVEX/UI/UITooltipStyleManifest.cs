using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX.UI
{
    /// <summary>
    /// Tooltip look: the prefab of each line style and the colours of stat values, bonuses and
    /// terms. Loaded from "Manifests/TooltipStyleManifest".
    /// </summary>
    [CreateAssetMenu(menuName = "Database/Tooltip Style Manifest")]
    public class UITooltipStyleManifest : ScriptableObject
    {
        [Serializable]
        public class StyleInfo
        {
            public UILineStyle lineStyle;
            public GameObject linePrefab;
        }

        public List<StyleInfo> styleInfos = new List<StyleInfo>();

        [Header("Tooltip")]
        public Color colorTextStatLabel = Color.white;
        public Color colorTextStatValue = Color.white;
        public Color colorTextStatBonus = Color.green;
        public Color colorTextDescriptionDefault = Color.white;
        public Color colorTermGame = Color.yellow;

        [Header("Stat Panel")]
        public Color colorPanelTextStatColor = Color.white;
        public Color colorPanelTextStatValue = Color.green;
        public Color colorPanelTextStatValueNegative = Color.red;
    }
}
