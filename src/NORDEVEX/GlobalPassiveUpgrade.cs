/*
 * Serializable pairing of a passive ID with its upgrade level.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public class GlobalPassiveUpgrade
    {
        public PassiveID passiveID;
        public int upgradeLevel;
    }
}
