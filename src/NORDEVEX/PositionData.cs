/*
 * Pieces at one position: a major piece, a floor piece and a list of minor pieces.
 */
using System.Collections.Generic;

namespace NORDEVEX
{
    [System.Serializable]
    public struct PositionData
    {
        public MajorPiece majorPiece;
        public FloorPiece floorPiece;
        public List<MinorPiece> minorPieces;
    }
}
