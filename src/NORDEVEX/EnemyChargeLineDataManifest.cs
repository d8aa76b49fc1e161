using System.Collections.Generic;
using UnityEngine;

namespace NORDEVEX
{
    /// <summary>
    /// Curves of the enemy charges (UnitChargeSystem) and of the anchored entities' paths and
    /// angles (EntityAnchorSystem), each keyed by its chargeLineID.
    /// </summary>
    [CreateAssetMenu(menuName = "Database/EnemyChargeLineDataManifest")]
    public class EnemyChargeLineDataManifest : ScriptableObject
    {
        public List<ChargeLineData> chargeLinesList = new List<ChargeLineData>();
        public List<ChargeLineData> anchorLinesList = new List<ChargeLineData>();
        public List<ChargeLineData> angleList = new List<ChargeLineData>();
    }
}
