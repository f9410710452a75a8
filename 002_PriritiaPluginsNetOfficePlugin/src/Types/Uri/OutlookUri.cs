/*
 * Maps Outlook locations to URI text and back. The text is the store id, then one
 * backslash-separated segment per folder, then optionally the item id marked by the "M" prefix,
 * with "|" and a sub-document id, as in "S\F1\F2\MI|2/a.txt". PartsToString builds this text for
 * the base constructor and StringToParts splits it. Parse picks the most specific class the parts
 * allow: store, folder, item, attachment or appointment occurrence.
 */
using System;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using System.Collections.Generic;
using System.Linq;
using Priritia.Common.Library.Exception;
using Priritia.Common.Library.System.Strings;

namespace Priritia.Plugins.NetOfficePlugin.Types.Uri
{
    public class OutlookUri : SysUri
    {
        private const string MapiMessageIdPrefix = "M";
        /// <summary>
        /// Cache for the readable form that DebugUri overrides return; this class itself does not
        /// set it.
        /// </summary>
        protected string m_debugUri;

        protected OutlookUri(StoreId storeId,
                             FolderId[] folderIds = null, ItemId itemId = null, SubDocumentId subDocumentId = null) :
            base(PartsToString(storeId, folderIds, itemId, subDocumentId))
        {
        }

        public virtual string DebugUri
        {
            get { return "Unknown"; }
        }

        public virtual LoggingProperties LoggingProperties
        {
            // A new property set is built on each read, so overrides can add entries to the base
            // result without touching shared state.
            get { return new LoggingProperties {{"URI", Str}, {"DebugUri", DebugUri}}; }
        }

        public static OutlookUri Parse(SysUri uri, bool throwOnError = true)
        {
            SubDocumentId subDocumentId;
            ItemId itemId;
            FolderId[] folderIds;
            StoreId storeId;
            // "S\F1\MI|2/a.txt" splits into store "S", folders ["F1"], item "I" and the
            // sub-document wrapped from "2/a.txt".
            StringToParts(uri.ToString(), out storeId, out folderIds, out itemId, out subDocumentId);

            // Text with no backslash yields no folder array, so it parses as a StoreUri.
            if (storeId != null)
            {
                if (folderIds != null)
                {
                    if (itemId != null)
                    {
                        // A sub-document of any other kind falls through to a plain ItemUri, so it
                        // is not kept.
                        if (subDocumentId != null)
                        {
                            var attachmentId = subDocumentId as AttachmentId;
                            if (attachmentId != null)
                            {
                                return new AttachmentUri(storeId, folderIds, itemId, attachmentId);
                            }
                            var occurrenceId = subDocumentId as AppointmentOccurrenceId;
                            if (occurrenceId != null)
                            {
                                return new AppointmentOccurrenceUri(storeId, folderIds, itemId, occurrenceId);
                            }
                        }
                        return new ItemUri(storeId, folderIds, itemId);
                    }
                    // A trailing backslash, as in "S\", gives an empty folder array rather than
                    // null, so the text parses as a FolderUri with no folders.
                    return new FolderUri(storeId, folderIds);
                }
                return new StoreUri(storeId);
            }

            if (throwOnError)
            {
                throw new OutlookInvalidUriException("Could not parse URI.").
                    Describe("URI", uri);
            }
            return null;
        }

        public static string MakeItemPart(ItemId itemId)
        {
            return string.Format("{0}{1}", MapiMessageIdPrefix, itemId);
        }

        protected static void StringToParts(string str, out StoreId storeId, out FolderId[] folderIds,
                                            out ItemId itemId, out SubDocumentId subDocumentId)
        {
            storeId = null;
            var folderIdList = new List<FolderId>();
            itemId = null;
            subDocumentId = null;

            // The first backslash ends the store id; text with none is taken whole as a store id.
            int nextSlashIndex = str.IndexOf("\\", StringComparison.Ordinal);
            if (nextSlashIndex < 0)
            {
                storeId = new StoreId(str);
                folderIds = null;
                return;
            }
            storeId = new StoreId(str.Substring(0, nextSlashIndex));
            string remains = str.Substring(nextSlashIndex + 1);
            while (remains.Length > 0)
            {
                // The first segment that starts with the prefix is the item. Everything after the
                // prefix, backslashes included, belongs to the item and sub-document, and parsing
                // stops.
                if (remains.StartsWith(MapiMessageIdPrefix))
                {
                    string itemAndSubDocumentIds = remains.Substring(MapiMessageIdPrefix.Length);
                    remains = string.Empty;
                    int subDocumentIdStart = itemAndSubDocumentIds.IndexOf("|",
                                                                     StringComparison.Ordinal);
                    // A "|" right after the prefix is at index 0 and is not taken as a separator:
                    // "M|x" gives item id "|x" and no sub-document.
                    if (subDocumentIdStart > 0)
                    {
                        itemId = new ItemId(itemAndSubDocumentIds.Substring(0, subDocumentIdStart));

                        subDocumentId = SubDocumentId.Wrap(itemAndSubDocumentIds.Substring(subDocumentIdStart + 1));
                    }
                    else
                    {
                        itemId = new ItemId(itemAndSubDocumentIds);
                    }
                }
                else
                {
                    nextSlashIndex = remains.IndexOf("\\", StringComparison.Ordinal);
                    if (nextSlashIndex < 0)
                    {
                        folderIdList.Add(new FolderId(remains));
                        remains = string.Empty;
                    }
                    else
                    {
                        folderIdList.Add(new FolderId(remains.Substring(0, nextSlashIndex)));
                        remains = remains.Substring(nextSlashIndex + 1);
                    }
                }
            }
            folderIds = folderIdList.ToArray();
        }

        private static string PartsToString(StoreId storeId, FolderId[] folderIds, ItemId itemId,
                                            SubDocumentId subDocumentId)
        {
            // An empty store id makes the whole URI empty, whatever other parts are given.
            if (StringType.IsNullOrEmpty(storeId))
            {
                return string.Empty;
            }
            if (folderIds == null)
            {
                return storeId.ToString();
            }
            // Each folder adds a leading backslash, so ["F1","F2"] becomes "\F1\F2", which is
            // appended directly after the store id.
            string folderSubStr = folderIds.Aggregate(string.Empty,
                                                      (current, folderId) =>
                                                      String.Format("{1}{0}{2}", "\\", current, folderId));
            if (StringType.IsNullOrEmpty(itemId))
            {
                return String.Format("{0}{1}", storeId, folderSubStr);
            }
            string itemSubStr = StringType.IsNullOrEmpty(subDocumentId)
                                    ? MakeItemPart(itemId)
                                    : String.Format("{0}{1}{2}", MakeItemPart(itemId), "|",
                                                    subDocumentId);
            // Item URIs put one more backslash before the item part, so store "S", no folders and
            // item "I" give "S\MI". This text is what StringToParts splits.
            return String.Format("{1}{2}{0}{3}", "\\", storeId, folderSubStr, itemSubStr);
        }
    }
}
