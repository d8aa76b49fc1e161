/*
 * Serializable homing settings with four uninitialized fields, so each starts at zero.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public class HomingConfiguration
    {
        public float speedHomingRotate;

        public float delayHoming;

        public float minRadiusFindingNewEnemy;

        public int countFindingNewEnemies;
    }
}
