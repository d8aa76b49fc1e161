/*
 * Serializable marked-enemy tuning: extra gold on kill, separate health modifiers for normal and
 * elite enemies, a speed modifier and a melee power increase.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public struct MarkedEnemyConfig
    {
        public GoldGivingOnHit extraGoldOnKillMarkedEnemy;
        public float           markedEnemyHealthMod;
        public float           markedEliteHealthMod;
        public float           markedEnemySpeedMod;
        public float           increaseMeleePowerValue;
    }
}
