namespace NORDEVEX
{
    /// <summary>
    /// A weapon's damages as the hero's stats make them, shown beside the base values in a
    /// description; isNotNull tells that they were computed.
    /// </summary>
    public struct ActualItemParameters
    {
        public float realDamage;
        public float secondaryDamage;
        public float thirdDamage;
        public bool isNotNull;
    }
}
