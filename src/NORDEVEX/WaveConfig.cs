using System;
using System.Collections.Generic;

namespace NORDEVEX
{
    /// <summary>
    /// One wave of a floor: when it starts (seconds into the floor, with up to timeJitter seconds
    /// of random delay) and the enemy groups it spawns.
    /// </summary>
    [Serializable]
    public class WaveConfig
    {
        public float timeStart;
        public float timeJitter;
        public List<EnemyConfig> enemyConfigs = new List<EnemyConfig>();
    }
}
