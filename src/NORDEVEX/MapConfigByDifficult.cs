/*
 * Serializable list of level-set map configs for one DifficultyID.
 */
using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    [Serializable]
    public struct MapConfigByDifficult
    {
        public DifficultyID difficultyID;
        public List<MapConfigByLevelSetData> mapConfigByLevelSet;
    }
}
