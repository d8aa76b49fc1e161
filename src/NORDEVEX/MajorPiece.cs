/*
 * Describes a major map piece: its id and prefab, its side, transform data, a placed flag, a place
 * option and a list of decor place option types.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct MajorPiece
    {
        public PieceID pieceID;
        public GameObject piecePrefab;
        public PlacePosition side;
        public TransformData transformData;
        /// <summary>
        /// As a struct field, placed changes only on the copy being edited. Copies do share the
        /// same decorPlaceOptionType list.
        /// </summary>
        public bool placed;
        public PlaceOption placeOption;
        public List<DecorPlaceOptionType> decorPlaceOptionType;
    }
}
