/*
 * Five aspect modes, Res_16_10 at 0 through Res_5_4 at 4.
 */
namespace NORDEVEX
{
    public enum ResolutionMode
    {
        Res_16_10, // 1920x1200
        Res_16_9, // 1920x1080
        Res_4_3, // 1600x1200
        Res_5_3,
        Res_5_4,
    }
}
