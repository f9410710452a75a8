using Priritia.Common.Library.System.Strings;

namespace Priritia.Common.Definitions.Uri
{
    /// <summary>
    /// URI of a source or document as the host knows it.
    /// </summary>
    public class SysUri : StringType
    {
        public SysUri(string str)
            : base(str, true)
        {
        }

        /// <summary>
        /// The URI text.
        /// </summary>
        public string Str
        {
            get { return ToString(); }
        }

        /// <summary>
        /// Null for a null string.
        /// </summary>
        public static SysUri Wrap(string str)
        {
            return str == null ? null : new SysUri(str);
        }
    }
}
