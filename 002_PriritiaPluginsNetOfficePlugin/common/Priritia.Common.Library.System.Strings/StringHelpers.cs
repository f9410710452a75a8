using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Priritia.Common.Library.System.Strings
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringHelpers
    {
        /// <summary>
        /// Returns the MD5 hash of the UTF-8 text as 32 lower-case hex digits.
        /// </summary>
        public static string CreateMd5Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
