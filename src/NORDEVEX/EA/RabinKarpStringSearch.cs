using System.Collections.Generic;

namespace NORDEVEX.EA
{
    /// <summary>
    /// Rabin-Karp substring search: a rolling hash of each window of the text is compared with
    /// the pattern's hash, and equal hashes are confirmed character by character.
    /// </summary>
    public class RabinKarpStringSearch
    {
        private const int Base = 256;
        private const int Modulus = 101;

        /// <summary>
        /// Start indices of every occurrence of pattern in text (overlapping ones included); empty
        /// when the pattern is empty or longer than the text.
        /// </summary>
        public List<int> Search(string text, string pattern)
        {
            var result = new List<int>();
            int n = text.Length;
            int m = pattern.Length;
            if (m == 0 || m > n) return result;

            // Base^(m-1) mod Modulus, the weight of the character leaving the window.
            int high = 1;
            for (int i = 0; i < m - 1; i++) high = high * Base % Modulus;

            int patternHash = 0;
            int windowHash = 0;
            for (int i = 0; i < m; i++)
            {
                patternHash = (patternHash * Base + pattern[i]) % Modulus;
                windowHash = (windowHash * Base + text[i]) % Modulus;
            }

            for (int i = 0; i <= n - m; i++)
            {
                if (patternHash == windowHash && string.CompareOrdinal(text, i, pattern, 0, m) == 0)
                {
                    result.Add(i);
                }

                if (i < n - m)
                {
                    windowHash = ((windowHash - text[i] * high % Modulus + Modulus) * Base + text[i + m]) % Modulus;
                }
            }
            return result;
        }
    }
}
