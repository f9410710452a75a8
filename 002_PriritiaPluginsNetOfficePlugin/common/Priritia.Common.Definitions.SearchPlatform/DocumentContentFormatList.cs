using System.Collections.Generic;

namespace Priritia.Common.Definitions.SearchPlatform
{
    /// <summary>
    /// List of content formats, in order of preference.
    /// </summary>
    public class DocumentContentFormatList : List<DocumentContentFormat>
    {
        public DocumentContentFormatList(params DocumentContentFormat[] formats)
            : base(formats)
        {
        }

        /// <summary>
        /// The formats separated by ";".
        /// </summary>
        public override string ToString()
        {
            return string.Join(";", this);
        }
    }
}
