/*
 * Serializable fixed font size and line spacing for one Language.
 */
namespace NORDEVEX.UI
{
    [System.Serializable]
    public struct LanguageInfor
    {
        public Language id;
        public float fixedFontSize;
        public float fixedLineSpace;
    }
}
