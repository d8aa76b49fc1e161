/*
 * Two map versions; MapV1 is value 0 and the default.
 */
namespace NORDEVEX
{
    public enum MapType
    {
        MapV1,
        MapV2
    }
}
