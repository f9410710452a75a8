using Priritia.Common.Library.System.Strings;

namespace Priritia.Common.Definitions.SearchPlatform
{
    /// <summary>
    /// Content format, named by a GUID in braces; compared case-insensitively.
    /// </summary>
    public class DocumentContentFormat : StringType
    {
        /// <summary>
        /// Content given as a COM IStream (the IID of IStream).
        /// </summary>
        public static readonly DocumentContentFormat Stream = new DocumentContentFormat("{0000000C-0000-0000-C000-000000000046}");

        /// <summary>
        /// Content given as a COM IStorage (the IID of IStorage).
        /// </summary>
        public static readonly DocumentContentFormat Storage = new DocumentContentFormat("{0000000B-0000-0000-C000-000000000046}");

        /// <summary>
        /// Content given as the path of a file.
        /// </summary>
        public static readonly DocumentContentFormat Filename = new DocumentContentFormat("{A629DB2A-136F-48AF-8015-7C92ECD69F10}");

        public DocumentContentFormat(string guid)
            : base(guid, false)
        {
        }
    }
}
