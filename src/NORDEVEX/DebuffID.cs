/*
 * Debuff ids 0..5 plus BlockMovement at 100, which B_Mov aliases.
 */
using Unity.Entities;

namespace NORDEVEX
{
    public enum DebuffID
    {
        None = 0,
        Root = 1,
        SpiderWeb = 2,
        SwampDebuff = 3,
        SlimeBossDebuff = 4,
        PullDebuff = 5,
        BlockMovement = 100,
        B_Mov = BlockMovement
    }
}
