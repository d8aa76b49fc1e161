using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// A V1 map: the main room's pieces, the extra rooms around it and the environment effects.
    /// </summary>
    public class MapData : ScriptableObject
    {
        public MapPiecesData mainMapData;
        public List<EnvironmentMapData> extraMapDatas = new List<EnvironmentMapData>();
        public List<EnvironmentEffectConfig> environmentEffects = new List<EnvironmentEffectConfig>();

        /// <summary>
        /// The first extra room on that side; default when there is none.
        /// </summary>
        public EnvironmentMapData GetExtraMapDataBySide(PlacePosition side)
        {
            var index = extraMapDatas.FindIndex(x => x.side == side);
            return index >= 0 ? extraMapDatas[index] : default;
        }
    }
}
