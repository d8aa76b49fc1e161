/*
 * Serializable ActionTimeData per skill, one field for each of four skills.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct TimeAttackSkill
    {
        public ActionTimeData timeAttackSkill1;
        public ActionTimeData timeAttackSkill2;
        public ActionTimeData timeAttackSkill3;
        public ActionTimeData timeAttackSkill4;
    }
}
