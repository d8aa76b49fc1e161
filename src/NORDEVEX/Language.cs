/*
 * Assigns each language a fixed number, with None at 0 and English at 1. Chinese is an alias equal
 * to TraditionalChinese (6), not SimplifiedChinese.
 */
namespace NORDEVEX
{    
    public enum Language
    {
        None = 0,
        English = 1,
        Japanese = 2,
        German = 3,
        Vietnamese = 4,
        SimplifiedChinese = 5,
        TraditionalChinese = 6,
        Russian = 7,
        Korean = 8,
        French = 9,
        Italian = 10,
        Spanish = 11,
        Polish = 12,
        Brazil = 13,
        Chinese = TraditionalChinese
    }
}
