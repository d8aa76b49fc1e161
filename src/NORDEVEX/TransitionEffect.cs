/*
 * Screen transition effects with explicit values 0 to 7; Fadein and Fadeout are second names for
 * FadeIn and FadeOut.
 */
namespace NORDEVEX
{
    public enum TransitionEffect
    {
        FadeIn = 0,
        FadeOut = 1,
        CustomTransition_1 = 2,
        CustomTransition_2 = 3,
        ArmoryRoomTransition = 4,
        ViewArmoryTransition = 5,
        WipeHorizontalToOnePoint = 6,
        CircleRoundDouble = 7,
        Fadein = FadeIn,
        Fadeout = FadeOut,
    }
}
