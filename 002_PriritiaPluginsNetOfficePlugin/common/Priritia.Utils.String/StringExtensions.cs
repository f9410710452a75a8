using System;
using System.Linq;

namespace Priritia.Utils.String
{
    /// <summary>
    /// String extensions.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Splits an Outlook list ("a; b" for recipients, "a, b" for categories and companies):
        /// on ";" when the text holds one, otherwise on ",". Entries are trimmed; with
        /// RemoveEmptyEntries the empty ones are dropped.
        /// </summary>
        public static string[] Split(this string value, StringSplitOptions options)
        {
            char separator = value.IndexOf(';') >= 0 ? ';' : ',';
            return value.Split(separator)
                        .Select(entry => entry.Trim())
                        .Where(entry => options == StringSplitOptions.None || entry.Length > 0)
                        .ToArray();
        }
    }
}
