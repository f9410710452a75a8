using System.Net;

namespace Priritia.Common.Library.Conversion
{
    /// <summary>
    /// Text to HTML conversion.
    /// </summary>
    public static class HtmlConversion
    {
        /// <summary>
        /// Wraps plain text in an HTML document: special characters are escaped and line breaks
        /// become &lt;br/&gt;.
        /// </summary>
        public static string ToHtml(this string text)
        {
            string body = WebUtility.HtmlEncode(text ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "<br/>\r\n");
            return "<html><body>" + body + "</body></html>";
        }
    }
}
