using Priritia.Common.Library.System.Strings;

namespace Priritia.Common.Definitions.SearchPlatform
{
    /// <summary>
    /// Content type token such as "ipm.note" or "text/plain"; compared case-insensitively.
    /// </summary>
    public class DocumentContentType : StringType
    {
        public DocumentContentType(string contentType)
            : base(contentType, false)
        {
        }
    }
}
