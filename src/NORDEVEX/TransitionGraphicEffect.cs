/*
 * Seven graphic transitions, 0 to 6; its Fadein is 6, unlike TransitionEffect.Fadein, which is 0.
 */
namespace NORDEVEX
{
    public enum TransitionGraphicEffect
    {
        BottomToTop,
        TopToBottom,
        RightToLeft,
        LeftToRight,
        Fade,
        Noise,
        Fadein
    }
}
