/*
 * Indexes the entries of the Outlook Global Address List as documents. Enumeration walks the list
 * through the session's Outlook namespace, turns each entry into a GalItem with GalItemFactory and
 * passes it to ProcessContact. Document retrieval parses a GalItemUri back into an item, then
 * fills content, properties and info as the flags ask. COM failures first go to
 * MapiExceptionHandler, which decides whether they are rethrown unchanged or replaced with a
 * plug-in exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using Priritia.Common.Definitions.Fields;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.Exception;
using Priritia.Common.Library.System.Strings;
using Priritia.Common.Logging;
using Priritia.Plugins.CommonPlugin;
using static Priritia.Plugins.CommonPlugin.Plugin;
using Priritia.Plugins.NetOfficePlugin.Mapi.Items.GalItems;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using Priritia.Utils.Configuration;
using Interop.IndexingPlugins;
using Exception = System.Exception;

namespace Priritia.Plugins.NetOfficePlugin.Sources
{
    public partial class GalSource : OutlookSource
    {
        private static readonly OutlookConfiguration OutlookConfiguration = new OutlookConfiguration();

        public GalSource()
        {
        }

        internal override OutlookConfiguration Configuration
        {
            get { return OutlookConfiguration; }
        }

        public override bool IsItemSupported(Mapi.Items.Item item)
        {
            return item is IGalSourceItem;
        }

        /// <summary>
        /// A null or empty source URI passes without effect. Any other value is passed to Handle at
        /// Warn level, with the URI attached.
        /// </summary>
        public void ValidateSourceUri(SysUri sourceUri)
        {
            if (!StringType.IsNullOrEmpty(sourceUri))
            {
                new OutlookMapiException().Describe("SourceUri", sourceUri).
                    Handle(
                        Logger.Level.Warn, "NetOffice:\u00A0Gal Source ValidateSourceUri: invalid sourceUri.");
            }
        }

        internal static void PushInto(IList<SourceDescriptor> sources)
        {
            sources.Add(new SourceDescriptor("GAL", () => new GalSource(), Fields.Topic.AddressBook));
        }

        internal override SearchPlatformSourceSettings GetSource()
        {
            return Services.ConfigManager.User.Engine.SearchPlatform.GetSourceFromSourceId("GAL");
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "Too complex already.")]
        protected override object InternalGetDocumentData(SysUri documentUri,
                                                          ElementDataFlags requestedDocumentData,
                                                          IDocumentInfo documentInfo,
                                                          PropertyList documentPropertyList,
                                                          DocumentContentFormat requestedFormat,
                                                          IStateControl stateControl)
        {
            // Declared outside the first try so that the second block and its finally can use and
            // dispose it.
            Priritia.Plugins.NetOfficePlugin.Mapi.Items.Item item;
            object contentObject = null;
            try
            {
                var galItemUri = GalItemUri.Parse(documentUri);
                item = GalItemFactory.GetItem(galItemUri, Session);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                // When MapiExceptionHandler.Handle returns true, the original COMException is
                // rethrown. Otherwise it is replaced by a not-found error that carries the URI.
                if (Mapi.MapiExceptionHandler.Handle(e))
                {
                    throw;
                }
                throw new OutlookObjectNotFoundException("Contact not found.", e).Describe("documentUri", documentUri);
            }
            // An entry of a kind the source does not index (an SMTP entry, say) gives no item.
            if (item == null)
            {
                throw new OutlookObjectNotFoundException("Contact not found.").Describe("documentUri", documentUri);
            }
            // Item is non-null from here on, so the finally can dispose it without a check. The
            // lookup failures above throw before this try is entered.
            try
            {
                if (requestedDocumentData.HasFlag(ElementDataFlags.PROVIDE_CONTENT))
                {
                    // For the MAPI content format, the content handed back is the document URI
                    // itself, not data read from the item.
                    if (requestedFormat.Equals(OutlookPlugin.ContentFormatMapi))
                    {
                        contentObject = documentUri;
                    }
                    else if (requestedFormat.Equals(DocumentContentFormat.Storage))
                    {
                        throw new NotSupportedException("Storage document format is not supported.");
                    }
                    else if (requestedFormat.Equals(DocumentContentFormat.Stream))
                    {
                        // Stream is the only format that reads item content; the item's stream is
                        // wrapped in ComStream for the caller.
                        contentObject = new ComStream(item.ContentStream());
                    }
                    else
                    {
                        throw new Priritia.Plugins.CommonPlugin.Exceptions.PluginInvalidArgumentException(
                            "requestedFormat");
                    }
                }

                // Properties and info are filled only when the flag is set and the caller passed a
                // target; a null target skips that part.
                if (requestedDocumentData.HasFlag(ElementDataFlags.PROVIDE_PROPERTIES) &&
                    documentPropertyList != null)
                {
                    ProvideSourceProperties(item, documentPropertyList);
                }

                if (requestedDocumentData.HasFlag(ElementDataFlags.PROVIDE_INFO) &&
                    documentInfo != null)
                {
                    ProvideItemDocumentInfo(item, documentInfo);
                }

                return contentObject;
            }
            catch (Exception e)
            {
                // Every exception from the block above, including the format errors, goes through
                // ExceptionHandler.Handle. When it returns false, the exception is dropped and the
                // method falls through to return null.
                if (ExceptionHandler.Handle(e))
                {
                    throw;
                }
            }
            finally
            {
                item.Dispose();
            }
            return null;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "Too complex already.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
            Justification = "Too coupled already.")]
        protected override void InternalEnumElements(SysUri sourceUri, DocumentSourceEnumCallback sourceEnumCallback,
                                                     EnumerationFlags enumFlags)
        {
            // Validation runs before the flag check, so a non-empty URI is reported even when
            // nothing will be enumerated.
            ValidateSourceUri(sourceUri);

            // Only document enumeration is served; a request without ENUM_DOCUMENTS returns at
            // once and makes no callbacks.
            if (!enumFlags.HasFlag(EnumerationFlags.ENUM_DOCUMENTS))
            {
                return;
            }

            try
            {
                // The using blocks release the address list and its entries. Outlook collections
                // are indexed from 1, hence the loop from 1 to Count inclusive, with Count read
                // again on each pass.
                using (AddressList addressList = Session.OutlookNamespace.GetGlobalAddressList())
                using (AddressEntries addressEntries = addressList.AddressEntries)
                    for (int i = 1; i <= addressEntries.Count; i++)
                    {
                        try
                        {
                            // The callback's status check runs before each entry is read, so it
                            // acts between entries rather than partway through one.
                            sourceEnumCallback.CheckStatus();
                            // The entry and its item are disposed after each pass. The factory
                            // gives null for entries it does not turn into items, and those are
                            // skipped.
                            using (AddressEntry addressEntry = addressEntries[i])
                            using (GalItem item = GalItemFactory.GetItemFromNetOfficeItem(addressEntry, Session))
                            {
                                if (item != null)
                                {
                                    ProcessContact(item, sourceEnumCallback);
                                }
                            }
                        }
                        catch (OutlookException e)
                        {
                            // An OutlookException from one entry is logged at Warn and the loop
                            // moves on. A COMException is not caught here, so it ends the whole
                            // enumeration at the outer catch.
                            e.Handle(
                                Logger.Level.Warn,
                                "NetOffice:\u00A0Mapi EnumElements: skipping item.");
                        }
                    }
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                if (Mapi.MapiExceptionHandler.Handle(e))
                {
                    throw;
                }
                // COM errors the MAPI handler does not rethrow become an OutlookMapiException
                // saying the GAL contacts are unavailable.
                throw new OutlookMapiException("GAL contacts are not available.", e);
            }
        }
    }
}
