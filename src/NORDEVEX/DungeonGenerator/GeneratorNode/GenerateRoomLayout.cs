/*
 * Entry node of a generator graph, creating the finalize data the later nodes fill. InitializeData
 * copies isMainRoom into the init data and creates MainRoomFinalizeData only for a main room;
 * InitializeSideRoomData always creates SideRoomFinalizeData, as GenerateRoomAround does for each
 * side room.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace NORDEVEX.DungeonGenerator.GeneratorNode
{
    [Serializable]
    public class GenerateRoomLayout : MapGeneratorNodeBase
    {
        public bool isMainRoom;

        public override void BuildData(CallBack callBack)
        {
            base.BuildData(callBack);
        }

        public void InitializeData(InitializeData initializeData, List<NumberTrapData> numberTrapData, int numberTrapType)
        {
            initializeData.isMainRoom = isMainRoom;
            if (isMainRoom)
            {
                _finalizeData = new MainRoomFinalizeData(initializeData, numberTrapData, numberTrapType);
            }
        }

        public void InitializeSideRoomData(InitializeData initializeData)
        {
            _finalizeData = new SideRoomFinalizeData(initializeData);
        }

        public override object GetValue(NodePort port)
        {
            return null;
        }
    }

}
