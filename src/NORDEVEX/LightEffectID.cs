/*
 * Lists light effects numbered implicitly: None is 0, Blink_1 is 1 and Pulsating_1 is 2.
 */
namespace NORDEVEX
{
    public enum LightEffectID
    {
        None,

        Blink_1,
        Pulsating_1,
    }
}
