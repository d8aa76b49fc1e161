/*
 * Serializable min-max attack range per skill, with one Vector2 for each of four skills.
 */
using System;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct RangeAttackSkill
    {
        public Vector2 minMaxAttackRangeSkill1;
        public Vector2 minMaxAttackRangeSkill2;
        public Vector2 minMaxAttackRangeSkill3;
        public Vector2 minMaxAttackRangeSkill4;
    }
}
