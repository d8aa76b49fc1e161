using UnityEngine;
using NORDEVEX.System;
using NORDEVEX.FSM;
using PlayerControl;
using Data;
using Map.Interactable;

namespace NORDEVEX {
    /// <summary>
    /// Implemented by weapons so a trail can get WeaponTrailInfo after OnTrailConfigure.
    /// </summary>
    public interface IWeaponTrailInfoProvider {
        public WeaponTrailInfo GetTrailInfo();
    }
}
