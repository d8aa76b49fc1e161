/*
 * Declares a contract for objects that supply WeaponTrailInfo to trails.
 */
using UnityEngine;
using NORDEVEX.FSM;

namespace NORDEVEX {
    public interface IWeaponTrailInfoProvider {
        public WeaponTrailInfo GetTrailInfo();
    }
}
