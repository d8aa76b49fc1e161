/*
 * Extra item data: attractor type, an embedded EntitySelector, count and amount, position and
 * rotation, knockback direction and a force modifier.
 */
using Unity.Mathematics;

namespace NORDEVEX
{
    public struct ExtraItem
    {
        #region Public Fields

        public AttractorType    attractorType;
        public EntitySelector   entitySelector;
        public int              numberItem;
        public float            amount;
        public float3           trans;
        public quaternion       rots;
        public float3           knockBackDirection;
        public float            forceMod;

        #endregion
    }
}
