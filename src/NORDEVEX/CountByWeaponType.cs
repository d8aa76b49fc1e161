namespace NORDEVEX
{
    /// <summary>
    /// Which kills a kill-count resolver counts: those of all weapons, or of one weapon category.
    /// </summary>
    public enum CountByWeaponType
    {
        AllWeapon,
        ByCategory,
    }
}
