/*
 * Serializable shield setup: prefab, break sound, vertical spawn offset and a list pairing minimum
 * magic power with shield values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    [Serializable]
    public struct GrantShieldAtStartFloorConfig
    {
        public GameObject               shieldPrefab;
        public AudioBundle              shieldBreakSfx;
        public float                    offsetYSpawnShield;
        public List<MagicConvertToShieldValue> convertData;
    }
}
