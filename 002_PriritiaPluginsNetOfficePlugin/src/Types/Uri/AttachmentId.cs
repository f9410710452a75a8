/*
 * Identifies an attachment inside an item as a sub-document id of the form index, slash, filename.
 * The constructor builds that text and keeps the index. Wrap reverses it by splitting at the first
 * slash, so "2/a/b.txt" gives index 2 and name "a/b.txt".
 */
using System;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.Exception;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Exception = System.Exception;

namespace Priritia.Plugins.NetOfficePlugin.Types.Uri
{
    public class AttachmentId : SubDocumentId
    {
        private const string IndexNameSeparator = "/";

        /// <summary>
        /// AttachmentId(3, "r.pdf") produces the text "3/r.pdf"; only the index is kept as a
        /// separate property.
        /// </summary>
        public AttachmentId(int index, string filename) :
            base($"{index}{IndexNameSeparator}{filename}")
        {
            Index = index;
        }

        public int Index { get; private set; }

        public static AttachmentId Wrap(ISubDocumentId subDocumentId, bool throwOnError = true)
        {
            return subDocumentId == null ? null : Wrap(subDocumentId.ToString(), throwOnError);
        }

        public static AttachmentId Wrap(string subDocumentId, bool throwOnError = true)
        {
            // Null input yields null whatever throwOnError says.
            if (subDocumentId == null)
            {
                return null;
            }
            var attachmentIndexSeparator = subDocumentId.IndexOf(IndexNameSeparator, StringComparison.InvariantCulture);
            // Without a slash, for example "report.pdf", the text is not an attachment id.
            if (attachmentIndexSeparator < 0)
            {
                if (throwOnError)
                {
                    throw new OutlookInvalidUriException("Attachment separator not found.").
                        Describe("SubDocumentId", subDocumentId);
                }
                return null;
            }
            string attachmentName = subDocumentId.Substring(attachmentIndexSeparator + 1);
            string attachmentIndex = subDocumentId.Substring(0, attachmentIndexSeparator);
            // An empty index, as in "/file.txt", is rejected; an empty name after the slash is
            // accepted.
            if (string.IsNullOrEmpty(attachmentIndex))
            {
                if (throwOnError)
                {
                    throw new OutlookInvalidUriException("Attachment index not found.").
                        Describe("SubDocumentId", subDocumentId);
                }
                return null;
            }

            int index;
            try
            {
                // Text such as "x/file.txt" makes Int32.Parse throw. With throwOnError set, that
                // parse exception is described and rethrown itself, not an
                // OutlookInvalidUriException.
                index = Int32.Parse(attachmentIndex);
            }
            catch (Exception e)
            {
                if (throwOnError)
                {
                    e.Describe("Could not parse attachment index string.", "SubDocumentId", subDocumentId);
                    throw;
                }
                return null;
            }
            return new AttachmentId(index, attachmentName);
        }
    }
}
