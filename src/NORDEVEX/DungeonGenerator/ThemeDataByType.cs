/*
 * Maps a ThemeType to two typed Addressable references; both must be loaded through Addressables
 * before their assets can be used.
 */
using System;
using UnityEngine.AddressableAssets;

namespace NORDEVEX.DungeonGenerator
{
    [Serializable]
    public struct ThemeDataByType
    {
        public ThemeType themeType;
        public AssetReferenceT<RollThemeData> rollThemeDataRef;
        public AssetReferenceT<SideRoomThemeData> sideRoomThemeDataRef;
    }
}
