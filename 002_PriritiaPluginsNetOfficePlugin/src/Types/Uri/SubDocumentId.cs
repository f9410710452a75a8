using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.Exception;
using Priritia.Common.Library.System.Strings;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;

namespace Priritia.Plugins.NetOfficePlugin.Types.Uri
{
    /// <summary>
    /// Identifies a sub-document (attachment) of a document.
    /// </summary>
    public class SubDocumentId : StringType, ISubDocumentId
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="str">The string to use to construct the ISubDocumentId.</param>
        public SubDocumentId(string str)
            : base(str, true)
        {
        }

        /// <summary>
        /// Wraps an existing ISubDocumentId into a strongly-typed SubDocumentId.
        /// </summary>
        /// <param name="subDocumentId">ISubDocumentId to wrap.</param>
        /// <returns>Wrapped ISubDocumentId.</returns>
        public static SubDocumentId Wrap(ISubDocumentId subDocumentId)
        {
            // A null id yields null instead of throwing.
            return (subDocumentId != null) ? Wrap(subDocumentId.ToString()) : null;
        }

        /// <summary>
        /// Wraps an existing string representation into a strongly-typed SubDocumentId.
        /// </summary>
        /// <param name="subDocumentIdString">String to wrap.</param>
        /// <returns>Wrapped ISubDocumentId.</returns>
        public static SubDocumentId Wrap(string subDocumentIdString)
        {
            // Occurrence ids are tried before attachment ids, so text both parsers accept becomes
            // an occurrence id; swapping the order changes the resulting type.
            SubDocumentId subDocumentId = AppointmentOccurrenceId.Wrap(subDocumentIdString, false);
            // A null result means this parser did not match, so the next one is tried.
            if (subDocumentId != null)
            {
                return subDocumentId;
            }

            subDocumentId = AttachmentId.Wrap(subDocumentIdString, false);
            if (subDocumentId != null)
            {
                return subDocumentId;
            }

            // This overload never returns null; text neither parser accepts throws, carrying the
            // input text.
            throw new OutlookMapiException("Could not parse sub-document id.").Describe("SubDocumentId", subDocumentIdString, true);
        }
    }
}
