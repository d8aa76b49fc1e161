/*
 * Holds a serializable rule for one decor group: placement option, type and position, and allowed
 * positions outside and inside the room. It also carries a generate type with a height range, both
 * permanent and interval placement data, a number range, prefab choices and decor data.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct PieceDecorPrefabData
    {
        public string name;
        public DecorPlaceOption decorPlaceOption;
        public DecorPlaceOptionType decorPlaceOptionType;
        public DecorPlacePosition decorPlacePosition;

        public bool generateLastIndexPosition;

        public List<PlacePosition> placePositions;
        public List<PlacePosition> placePositionsInsideRoom;
        public DecorGenerateType decorGenerateType;
        public Vector2Int heightRangeCondition;

        /// <summary>
        /// Both placement structs are always stored, whichever generate type is set.
        /// </summary>
        public PieceDecorPermanentTypeData pieceDecorPermanentTypeData;
        public PieceDecorIntervalWithConditionTypeData pieceDecorIntervalWithConditionTypeData;

        /// <summary>
        /// number holds two ints as a Vector2Int.
        /// </summary>
        public Vector2Int number;

        /// <summary>
        /// Each entry is a DecorPrefabChance.
        /// </summary>
        public List<DecorPrefabChance> prefabs;

        public PieceDecorData pieceDecorData;
    }
}
