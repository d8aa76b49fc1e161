/*
 * Seven run statistics, from FloorReached (0) through Runtime (6).
 */
namespace NORDEVEX.UI
{
    public enum StatisticsType
    {
        FloorReached,
        InventoryExpanded,
        GoldEarned,
        EnemyDefeated,
        TotalDamage,
        Difficulty,
        Runtime
    }
}
