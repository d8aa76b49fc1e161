/*
 * Serializable float scaling for four skills, one field each.
 */
using System;

namespace NORDEVEX
{
    [System.Serializable]
    public struct SkillDamageScaling
    {
        public float skill1;
        public float skill2;
        public float skill3;
        public float skill4;
    }
}
