/*
 * Two text modes: Localization (0) and Translation (1).
 */
namespace NORDEVEX
{
    public enum TranslationType
    {
        Localization,
        Translation
    }
}
