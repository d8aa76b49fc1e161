/*
 * Five quality levels, ordered from Lowest (0) through Ultra (4).
 */
namespace NORDEVEX
{
    public enum GraphicQuality
    {
        Lowest,
        Low,
        Normal,
        High,
        Ultra
    }
}
