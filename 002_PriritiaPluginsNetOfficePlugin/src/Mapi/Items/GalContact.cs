/*
 * Presents an Outlook Exchange distribution-list entry from the global address list as a plugin
 * Item, so it can go through the same property and indexing pipeline as mail items. GalItemWrapper
 * gives the entry the IItemWrapper shape. It takes the name, ID and SMTP address from the entry
 * and returns fixed values for dates, size, class, sensitivity and importance. GalContact reports
 * one fixed location and no attachments, and adds contact properties after the base class has
 * added its own. COM errors go to MapiExceptionHandler: when it returns true the original
 * exception is rethrown, otherwise it is wrapped in an OutlookMapiException described with
 * LoggingProperties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Priritia.Common.Definitions.Fields.Types;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using Priritia.Common.Definitions.SearchPlatform;
using Interop.IndexingPlugins;
using NetOffice;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    /// <summary>
    /// Provides access to Outlook global address list contacts.
    /// </summary>
    internal class GalContact : Item, IGalSourceItem
    {
        #region Constants

        /// <summary>
        /// Email type used for Outlook users.
        /// Don't use the typical "SMTP" type for Outlook if not necessary; Outlook shows a non native icon for SMTP type.
        /// </summary>
        private const int EmailtypeOutlook = 0;

        /// <summary>
        /// Every GAL contact reports this same value, both as Location and, wrapped, as
        /// DisplayLocation.
        /// </summary>
        private const string GalLocation = "Global Address List";

        #endregion

        #region Nested types

        /// <summary>
        /// Wrapper class around the outlook item
        /// </summary>
        public class GalItemWrapper : NetOffice.OutlookApi.ExchangeDistributionList, IItemWrapper
        {
            /// <summary>
            /// The argument is cast to COMObject, so any other object fails here with an
            /// InvalidCastException.
            /// </summary>
            public GalItemWrapper(object item)
                : base((COMObject)item)
            {
            }

            /// <summary>
            /// The primary SMTP address is offered under the Email1Address name, so GalContact
            /// reads it the way it would read a contact's first address.
            /// </summary>
            public string Email1Address => PrimarySmtpAddress;

            public string EntryID => ID;

            public new string Subject => Name;

            /// <summary>
            /// Neither timestamp is read from the entry; both return the shared NullDateTime value
            /// from Item.
            /// </summary>
            public new DateTime LastModificationTime => Priritia.Plugins.NetOfficePlugin.Mapi.Items.Item.NullDateTime;

            public new DateTime CreationTime => Priritia.Plugins.NetOfficePlugin.Mapi.Items.Item.NullDateTime;

            /// <summary>
            /// No message class is reported for a GAL entry, so callers get null here.
            /// </summary>
            public new string MessageClass => null;

            public new OlDownloadState DownloadState => OlDownloadState.olFullItem;

            /// <summary>
            /// The entry's size is not read; -1 is returned, and the download state always reports
            /// a full item.
            /// </summary>
            public new int Size => -1;

            public new string Categories => string.Empty;

            public new OlSensitivity Sensitivity => OlSensitivity.olNormal;

            public new OlImportance Importance => OlImportance.olImportanceNormal;

            // Explicit implementations for the IItemWrapper interface.
            object IItemWrapper.Parent => Parent;

            /// <summary>
            /// The explicit interface members forward to the list's own accessor and session,
            /// because these names are not hidden with new.
            /// </summary>
            PropertyAccessor IItemWrapper.PropertyAccessor => base.PropertyAccessor;

            _NameSpace IItemWrapper.Session => base.Session;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Used internally by the plugin.
        /// </summary>
        /// 
        /// <param name="item"></param>
        /// <param name="session"></param>
        /// <param name="storeId"></param>
        protected internal GalContact(GalItemWrapper item, Session session, StoreId storeId)
            : base(session, storeId)
        {
            // The wrapper is kept only here and is handed to the base class through ItemWrapper.
            Item = item;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the Email1Address of the GAL item.
        /// </summary>
        public string Email1Address

        {
            get
            {
                try
                {
                    // This call reaches Outlook over COM and can throw a COMException.
                    return Item.Email1Address;
                }
                catch (COMException e)
                {
                    // A true result means the handler wants the original exception to propagate
                    // unchanged.
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    // Any other COM failure is wrapped with the item's logging details and left to
                    // the caller to log.
                    throw new OutlookMapiException(e).Describe(LoggingProperties); // Don't log here.
                }
            }
        }

        public override string Location
        {
            get
            {
                try
                {
                    return GalLocation;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties); // Don't log here.
                }
            }
        }

        public override DisplayString DisplayLocation
        {
            get
            {
                try
                {
                    // A new DisplayString is built from the constant on every read.
                    return DisplayString.Wrap(GalLocation);
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties); // Don't log here.
                }
            }
        }

        /// <summary>
        /// Gets the NetOffice item.
        /// </summary>
        protected internal GalItemWrapper Item { get; private set; }

        /// <summary>
        /// Gets the NetOffice item as a PropertyAccessor.
        /// </summary>
        protected override IItemWrapper ItemWrapper => Item;

        #endregion

        #region Methods

        /// <summary>
        /// Get the attachments.
        /// </summary>
        /// 
        /// <returns></returns>
        protected internal override Attachments GetAttachments()
        {
            // Callers that enumerate attachments get an empty collection, while a direct lookup by
            // id throws (see GetInternalAttachment).
            return new Attachments();
        }

        /// <summary>
        /// A GAL contact has no attachments.
        /// </summary>
        protected override NetOffice.OutlookApi.Attachment GetInternalAttachment(AttachmentId attachmentId)
        {
            throw new NotSupportedException("A GAL contact has no attachments.");
        }

        /// <summary>See IExtractable.PushInto()</summary>
        public override void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            // The base properties are added first, then the GAL-specific ones.
            base.PushInto(outputProperties, extractionElseSource);

            try
            {
                // True selects the extraction properties; false selects the properties used when
                // the item acts as a data source.
                if (extractionElseSource)
                {
                    // Only extraction output gets the contact class tag, with the fixed value 2.
                    outputProperties.SafeAddProperty("internal_contactclass", () => 2, () => LoggingProperties);
                }
                else // As a data source.
                {
                    // The Outlook email type (0) is used here rather than an SMTP type.
                    outputProperties.SafeAddProperty("contacttype", () => EmailtypeOutlook, () => LoggingProperties);
                    // The lambda runs the Email1Address getter, so that getter's COM handling
                    // applies whenever the value is evaluated.
                    outputProperties.SafeAddProperty("email1", () => Email1Address, () => LoggingProperties);
                    outputProperties.SafeAddProperty("title", () => DisplayName, () => LoggingProperties);
                    // Every GAL contact is flagged as remote.
                    outputProperties.SafeAddProperty("isremote", () => true, () => LoggingProperties);
                }
            }
            catch (COMException e)
            {
                // A COM failure here is rethrown only when the handler asks for it.
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }

                // Otherwise the failure is logged at Caution level and swallowed, so the base
                // properties and any added before the failure stay in the list.
                e.Handle(Logger.Level.Caution, "Failed to add some properties.", LoggingProperties);
            }
        }

        /// <summary>
        /// Indexes the core properties.
        /// </summary>
        /// 
        /// <param name="documentInfo"></param>
        /// 
        public override void PushInto(IDocumentInfo documentInfo)
        {
            // There is no GAL-specific document info; the call only delegates to the base class.
            base.PushInto(documentInfo);
        }

        /// <summary>
        /// Indexes the specified properties.
        /// </summary>
        /// <param name="outputContentStream"></param>
        /// <param name="outputType"></param>
        /// 
        public override void PushInto(Stream outputContentStream, DocumentContentType outputType)
        {
            // Content output is also left entirely to the base implementation.
            base.PushInto(outputContentStream, outputType);
        }

        #endregion
    }
}
