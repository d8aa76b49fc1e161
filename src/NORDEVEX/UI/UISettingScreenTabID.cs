/*
 * The settings screen's three tabs: General 0, Gameplay 1 and Graphics 2.
 */
namespace NORDEVEX.UI
{
    public enum UISettingScreenTabID
    {
        General,
        Gameplay,
        Graphics,
    }
}
