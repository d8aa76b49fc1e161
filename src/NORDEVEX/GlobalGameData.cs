/*
 * Pair of material counts that can be turned into a sprite-tagged text string.
 */
using System;

namespace NORDEVEX
{
    [Serializable]
    public class GlobalGameData
    {
        public int material1;
        public int material2;

        public bool IsNull() => material1 == 0 && material2 == 0;

        /// <summary>
        /// Generates a single string with an icon for each non-zero value.
        /// </summary>
        public string ToIcon()
        {
            bool has1 = material1 != 0;
            bool has2 = material2 != 0;

            string m1 = has1 ? $"{material1} <sprite name=IconsRes_0>" : "";
            string m2 = has2 ? $"{material2} <sprite name=IconsRes_1>" : "";

            // Example: 3 and 5 give "+3 <sprite name=IconsRes_0>, 5 <sprite name=IconsRes_1>".
            // Zero and zero give an empty string. A "+" is added only when a count is above zero.
            return (material1 > 0 || material2 > 0 ? "+" : "") + m1 + ((has1 && has2) ? ", " + m2 : m2);
        }
    }
}
