/*
 * Per-room working data for a side room, filled from InitializeData, which also supplies the theme
 * graph used for that room.
 */
using UnityEngine;

namespace NORDEVEX.DungeonGenerator
{
    public class SideRoomFinalizeData : FinalizeData
    {
        private DungeonThemeGraph _roomSideThemeGraph;
        /// <summary>
        /// Set from initializeData.themeGraph in the constructor; the setter allows it to be
        /// replaced later.
        /// </summary>
        public DungeonThemeGraph RoomSideThemeGraph { get => _roomSideThemeGraph; set => _roomSideThemeGraph = value; }

        public SideRoomFinalizeData(InitializeData initializeData) : base(initializeData)
        {
            _initializeData = initializeData;
            _currentLevel = initializeData.currentLevel;
            _widthRoom = initializeData.widthRoom;
            _lenghtRoom = initializeData.lenghtRoom;
            _additionSize = initializeData.additionSize;
            _tileSize = initializeData.tileSize;
            _roomSideThemeGraph = initializeData.themeGraph;

            wallData = initializeData.wallData;
            wallDeepData = initializeData.wallDepthData;
            // The grid includes a margin on every side. Example: a room 10 by 8 with margin 2
            // gives a 14 by 12 array.
            _cellData = new CellData[_widthRoom + (_additionSize * 2), _lenghtRoom + (_additionSize * 2)];
        }
    }
}
