/*
 * Checks whether a StringBuilder ends with a string by copying only a tail of that string's length
 * and comparing it.
 */
using System;
using System.Text;

namespace DrareVia.Core.Extensions
{
    public static class StringBuilderExtension
    {
        public static bool EndsWith(this StringBuilder sb, string test)
        {
            // Uses current-culture comparison when no comparison is given.
            return sb.EndsWith(test, StringComparison.CurrentCulture);
        }

        public static bool EndsWith(this StringBuilder sb, string test, StringComparison comparison)
        {
            // Text longer than the builder can't match, and this also keeps the start index from
            // going negative.
            if (sb.Length < test.Length)
            {
                return false;
            }

            return sb.ToString(sb.Length - test.Length, test.Length).Equals(test, comparison);
        }
    }
}
