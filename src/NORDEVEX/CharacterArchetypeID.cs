/*
 * Archetype ids: None is 0, and Archetype1 through Archetype13 take 1 through 13 by implicit
 * increment.
 */
namespace NORDEVEX
{
    public enum CharacterArchetypeID
    {
        None = 0,
        Archetype1,
        Archetype2,
        Archetype3,
        Archetype4,
        Archetype5,
        Archetype6,
        Archetype7,
        Archetype8,
        Archetype9,
        Archetype10,
        Archetype11,
        Archetype12,
        Archetype13
    }
}
