namespace NORDEVEX
{
    /// <summary>
    /// One damage amount with a flag to skip armour.
    /// </summary>
    public struct CollectedDamage
    {
        public float damage;
        public bool ignoreArmor;
    }
}
