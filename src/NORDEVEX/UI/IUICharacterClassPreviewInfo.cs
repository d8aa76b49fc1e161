/*
 * Paired ShowInforPerk and HideInforPerk calls, both without arguments.
 */
namespace NORDEVEX.UI
{
    public interface IUICharacterClassPreviewInfo
    {
        void ShowInforPerk();
        void HideInforPerk();
    }
}
