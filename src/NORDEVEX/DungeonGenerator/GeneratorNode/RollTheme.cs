/*
 * Rolls a main room's themes for the current level and stores the results in the shared finalize
 * data. These are the wall and wall-depth lists, the theme graphs later used for walls,
 * environment effect configs and spawn prop data. The chain then continues to the next node.
 */
using System;
using System.Collections.Generic;
using NORDEVEX.DungeonGenerator.ThemeNode;
using UnityEngine;
using XNode;

namespace NORDEVEX.DungeonGenerator.GeneratorNode
{
    [System.Serializable]
    public class RollTheme : MapGeneratorNodeBase
    {
        public override void BuildData(CallBack callBack)
        {
            // Side rooms, and main rooms with no theme data, skip the roll and pass the data along
            // as it is.
            if (_finalizeData.IsMainRoom && _finalizeData.InitializeData.currentThemeData != null && _finalizeData.InitializeData.currentThemeData.Count > 0)
            {
                RollMainRoomThemeData(_finalizeData.InitializeData.currentThemeData);
            }

            base.BuildData(callBack);
        }

        private void RollMainRoomThemeData(List<ThemeVariantDataSO> themeVariantDataSo)
        {
            URandom random = URandom.CreateSeeded();
            int level = _finalizeData.CurrentLevel;
            List<ThemeVariantData> tempThemes = new List<ThemeVariantData>();
            foreach (var variantDataSo in themeVariantDataSo)
            {
                // Variants from every theme asset are pooled in asset order, filtered by
                // GetThemeData for the level.
                tempThemes.AddRange(variantDataSo.GetThemeData(level));
            }
            if (tempThemes.Count > 0)
            {
                MainRoomFinalizeData mainRoomFinalizeData = _finalizeData as MainRoomFinalizeData;
                if (mainRoomFinalizeData != null)
                {
                    // Only the first Wall variant is used. With none, an empty list is set, so
                    // later nodes see no walls instead of null.
                    int indexOf = tempThemes.FindIndex(x => x.themeVariantType == ThemeVariantType.Wall);
                    // This assigns the variant's own list instance, not a copy.
                    _finalizeData.wallData = indexOf != -1 ? tempThemes[indexOf].numberWallData : new List<WallData>();
                    int deepIndex = tempThemes.FindIndex(x => x.themeVariantType == ThemeVariantType.WallDepth);
                    _finalizeData.wallDeepData = deepIndex != -1 ? tempThemes[deepIndex].numberWallData : new List<WallData>();
                    foreach (var data in tempThemes)
                    {
                        if (data.UseThemeGraph)
                        {
                            // Only variants flagged UseThemeGraph add a graph. Add appends to what
                            // is already in the list.
                            mainRoomFinalizeData.MainRoomFinalizeThemeGraph.Add(data.themeVariant);
                        }
                    }

                    mainRoomFinalizeData.EnvironmentEffectConfigs =
                        _finalizeData.InitializeData.environmentEffectConfig;
                    mainRoomFinalizeData.SpawnPropData = _finalizeData.InitializeData.spawnPropData;
                }
            }
        }

        public override object GetValue(NodePort port)
        {
            return null;
        }
    }
}
