/*
 * Describes a minor map piece: id, prefab, side, transform data, one DecorPlaceOption and an
 * instance-material flag, with no placed flag.
 */
using UnityEngine;

namespace NORDEVEX
{
    [System.Serializable]
    public struct MinorPiece
    {
        public PieceID pieceID;
        public GameObject piecePrefab;
        public PlacePosition side;
        public TransformData transformData;
        public DecorPlaceOption decorPlaceOption;
        public bool useInstanceMaterial;
    }
}
