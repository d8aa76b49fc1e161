/*
 * Debuff domain ids backed by uint, where TotalCount (2) counts Feast and HolyRelic, and two
 * aliases reuse those values; plus the buff domain types.
 */
namespace NORDEVEX
{
    public enum DebuffDomainID : uint
    {
        Feast = 0,
        HolyRelic = 1,
        TotalCount = 2,
        FeastDomain = Feast,
        ConquerorsBlessing = HolyRelic
    }

    public enum BuffDomainType
    {
        Health,
        Speed,
        Damage,
    }
}
