/*
 * Holds content types in a List, seeded from the constructor's arguments in order.
 */
using System.Collections.Generic;

namespace Priritia.Common.Definitions.SearchPlatform
{
    /// <summary>
    /// List of content types.
    /// </summary>
    public class DocumentContentTypeList : List<DocumentContentType>
    {
        /// <summary>
        /// Called with no arguments, it gives an empty list.
        /// </summary>
        public DocumentContentTypeList(params DocumentContentType[] contentTypes)
            : base(contentTypes)
        {
        }
    }
}
