/*
 * Defines thirteen named shades, from base tones through border, button, header, effect and
 * animation roles, numbered zero to twelve.
 */
namespace DuloGames.UI
{
    public enum ColorSchemeShade
    {
        Primary,
        Secondary,
        Light,
        Dark,
        Effect,
        BordersPrimary,
        BordersSecondary,
        ButtonPrimary,
        ButtonSecondary,
        WindowHeader,
        Effect2,
        Effect3,
        Animation
    }
}
