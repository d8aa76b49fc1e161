/*
 * Six spawn location modes, AroundHero at 0, the default, to Far at 5.
 */
namespace NORDEVEX
{
    public enum SpawnLocationMode
    {
        AroundHero,
        MapEdge,
        Random,
        Burst,
        MapScatter,
        Far
    }
}
