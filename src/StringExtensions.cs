/*
 * Case-insensitive ordinal equality and substring tests, as extension methods.
 */
using System;

namespace Sollavo.Etl
{
    /// <summary>
    /// Ordinal string comparisons that ignore case.
    /// </summary>
    public static class StringExtensions
    {
        public static bool EqualsIgnoreCase(this string text, string value)
        {
            return string.Equals(text, value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainsIgnoreCase(this string text, string value)
        {
            // Unlike EqualsIgnoreCase, this throws on a null text, because IndexOf is called on
            // it.
            return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
