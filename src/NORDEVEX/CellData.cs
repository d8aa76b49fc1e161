/*
 * Per-entity snapshot holding position, avoidance and hit distances, knockback force and a
 * stationary flag, plus charge state in the ChargeAction region.
 */
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct CellData
    {
        public Entity entity;
        public float3 position;
        public float avoidanceDistance;

        public float hitDistance;
        public float knockbackForce;

        public bool stationary;

        #region ChargeAction

        public bool charging;
        public float pushingForce;
        public float3 chargeDir;

        #endregion
    }
}
