/*
 * Serializable pair of a minimum kill count and an enemy number.
 */
using System;

namespace NORDEVEX
{
    [System.Serializable]
    public struct KillCountTableValueData
    {
        public int minNumberKill;
        public int numberEnemy;
    }
}
