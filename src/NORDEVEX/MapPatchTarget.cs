/*
 * Pairs one PlacePosition with the list of PieceIDs for it.
 */
using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    [Serializable]
    public struct MapPatchTarget
    {
        public PlacePosition targetPosition;
        public List<PieceID> patchIds;
    }
}
