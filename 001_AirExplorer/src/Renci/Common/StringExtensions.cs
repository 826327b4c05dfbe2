/*
 * String helpers: Quote wraps a value in double quotes without escaping it, and NormalizeFormC
 * falls back to the input when normalization throws.
 */
using System.Text;

namespace Renci.Common
{
    internal static class StringExtensions
    {
        internal static string Quote(this string value)
        {
            return "\"" + value + "\"";
        }

        internal static string NormalizeFormC(this string value)
        {
            try
            {
                return value.Normalize(NormalizationForm.FormC);
            }
            catch { return value; }
        }

    }
}
