/*
 * Serializable pairing of a DifficultyID with a sword skill config.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct SkillConfigByDifficult
    {
        public DifficultyID                  difficultyID;
        public FinalBoss_SwordWeapon_SkillConfig configData;
    }
}
