namespace NORDEVEX
{
    /// <summary>
    /// CharacterCount equals the number of real characters: values 0..38 make 39 entries. New
    /// characters go before it, and its value rises by one for each.
    /// </summary>
    public enum CharacterID
    {
        DefaultCharacter = 0,
        Character1 = 1,
        Character2 = 2,
        Character3 = 3,
        Character4 = 4,
        Character5 = 5,
        Character6 = 6,
        Character7 = 7,
        Character8 = 8,
        Character9 = 9,
        Character10 = 10,
        Character11 = 11,
        Character12 = 12,
        Character13 = 13,
        Character14 = 14,
        Character15 = 15,
        Character16 = 16,
        Character17 = 17,
        Character18 = 18,
        Character19 = 19,
        Character20 = 20,
        Character21 = 21,
        Character22 = 22,
        Character23 = 23,
        Character24 = 24,
        Character25 = 25,
        Character26 = 26,
        Character27 = 27,
        Character28 = 28,
        Character29 = 29,
        Character30 = 30,
        Character31 = 31,
        Character32 = 32,
        Character33 = 33,
        Character34 = 34,
        Character35 = 35,
        Character36 = 36,
        Character37 = 37,
        Character38 = 38,
        CharacterCount = 39,

        /// <summary>
        /// 3000 lies outside 0..CharacterCount, so checks bounded by CharacterCount exclude it.
        /// </summary>
        None = 3000 // Might be null when we're not joining server but using Init Service for record ID device - that might be checked at Main Menu Scene.
    }
}
