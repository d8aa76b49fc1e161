/*
 * An AttackInfo list with a separate count. BlobArray is valid only inside blob asset memory, so
 * this struct must be built through a BlobBuilder.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public struct ComboAttackInfo
    {
        public int count;
        public BlobArray<AttackInfo> comboAttackProjectileInfo;
    }
}
