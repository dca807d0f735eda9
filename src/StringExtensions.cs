/*
 * Small string helpers that treat null and empty alike, used for form checks and fallbacks.
 */
using System.Linq;

namespace JaltaZo
{
    public static class StringExtensions
    {
        public static string Or(this string value, string alternative)
        {
            return string.IsNullOrEmpty(value) ? alternative : value;
        }
        public static bool HasValue(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }
        public static string Last4(this string value)
        {
            // For example, "123456789" gives "6789", and anything shorter than four characters
            // gives an empty string.
            if (value.HasValue() && value.Length >= 4)
                return value[^4..];
            else
                return "";
        }
        public static bool All(this string[] values)
        {
            return values.All(v => v.HasValue());
        }
        public static bool IsValidRegex(this string value)
        {
            if (value.HasValue())
            {
                try
                {
                    // Building the Regex serves only as a syntax check. A pattern that fails to
                    // parse throws, and the method falls through to false.
                    return new System.Text.RegularExpressions.Regex(value) != null;
                }
                catch
                {
                }
            }
            return false;
        }
    }
}
