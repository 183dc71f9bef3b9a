/*
 * Builds a string of size random capital letters A to Z, lowercased on request; a size of zero or
 * less returns an empty string.
 */
using System;
using System.Linq;
using System.Text;

namespace Welsaro.Datum.Components.AdaptiveUDP
{
    class RandomStringHelper
    {
        public static string RandomString(int size, bool lowerCase)
        {
            StringBuilder builder = new StringBuilder();
            Random random = new Random();
            char ch;
            while (builder.Length < size)
            {
                // For example, NextDouble 0.5 gives 65 + 13 = 78, the letter N.
                ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(ch);
            }
            if (lowerCase)
                return builder.ToString().ToLower();
            return builder.ToString();
        }
    }
}
