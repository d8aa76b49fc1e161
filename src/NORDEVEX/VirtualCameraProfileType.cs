/*
 * Five virtual camera profiles, Normal 0, the default, to OverheadHigh 4.
 */
namespace NORDEVEX
{
    public enum VirtualCameraProfileType
    {
        Normal,
        High,
        VeryHigh,
        Overhead,
        OverheadHigh
    }

}
