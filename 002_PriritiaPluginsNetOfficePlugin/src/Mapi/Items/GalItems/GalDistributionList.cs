/*
 * Represents an Exchange distribution list from the global address list as a GalItem that can be
 * pushed into property lists, document info, content streams and vCards. The constructor wraps the
 * NetOffice ExchangeDistributionList in the nested GalDistributionListItemWrapper. The ItemWrapper
 * override hands that same wrapper to the base class, so base GalItem code and the vCard override
 * both read the list through one object. The vCard override fills only address, e-mail, formatted
 * name, nickname, notes and UID, and every other push is left to GalItem. Dates, size, sensitivity
 * and similar metadata come as fixed values from InternalGalItemWrapper.
 */
using System;
using System.IO;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Library.Exception;
using Priritia.Plugins.NetOfficePlugin.Libs.VCard;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using NetOffice.OutlookApi;
using Priritia.Plugins.NetOfficePlugin.Sources;
using IDocumentInfo = Interop.IndexingPlugins.IDocumentInfo;
using NetOffice.OutlookApi.Enums;
using PropertyList = Priritia.Common.Library.COM.PropertyList;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items.GalItems
{
    internal class GalDistributionList : GalItem, IGalSourceItem
    {
        #region Constructors.

        // Internal constructor.
        protected internal GalDistributionList(AddressEntry parent, ExchangeDistributionList item, Session session, StoreId storeId)
            : base(parent, session, storeId)
        {
            // The parent AddressEntry goes to the base class, while the list itself is reachable
            // only through this wrapper. Item has a private setter and is set only here, so it
            // does not change after construction.
            Item = new GalDistributionListItemWrapper(item);
        }

        #endregion
                        #region Overridden protected properties.

        protected internal GalDistributionListItemWrapper Item { get; private set; }

        /// <summary>
        /// Exposes Item through the base class's IItemWrapper contract, so base GalItem logic works
        /// on the distribution list without knowing its concrete type.
        /// </summary>
        protected override Item.IItemWrapper ItemWrapper
        {
            get { return Item; }
        }
        #endregion

        #region Public methods.

        /// <summary>
        /// ContentStream and the document-info and stream pushes below only call GalItem, so the
        /// base class builds these outputs for a list entirely.
        /// </summary>
        public override Stream ContentStream()
        {
            return base.ContentStream();
        }

        /// <summary>
        /// Downloads the gal item in the outputProperties PropertyList.
        /// </summary>
        public override void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            // For a distribution list, every entry written to outputProperties comes from GalItem,
            // in both extraction and source mode. GalUser adds contact fields after this call, and
            // this class adds none.
            base.PushInto(outputProperties, extractionElseSource);

            try
            {
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                if (MapiExceptionHandler.Handle(exception, null, LoggingProperties))
                {
                    throw;
                }
                exception.Handle(Common.Logging.Logger.Level.Error, "Failed to add some properties.", LoggingProperties);

            }
        }

        public override void PushInto(IDocumentInfo documentInfo)
        {
            base.PushInto(documentInfo);
        }

        public override void PushInto(Stream outputContentStream, DocumentContentType outputType)
        {
            base.PushInto(outputContentStream, outputType);
        }

        #endregion

        #region Overridden protected methods.

        protected override void PushInto(VCard vcard)
        {
            // Only the second value carries data, Item.Address read through ValueOrDefault. The
            // slots that GalUser fills with street, city, state and postal code stay empty strings
            // here.
            vcard.Addresses.Add(
                DeliveryAddressType_enum.Preferred,
                ValueOrDefault(() => Item.Address),
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty);
            // E-mail is read through GalItemWrapper.Email1Address, which the wrapper in this class
            // maps to PrimarySmtpAddress.
            vcard.EmailAddresses.Add(
                EmailAddressType_enum.Internet,
                ValueOrDefault(() => GalItemWrapper.Email1Address));

            vcard.FormattedName =
                ValueOrDefault(() => Item.Name);
            vcard.NickName =
                ValueOrDefault(() => Item.Alias);
            vcard.NoteText =
                ValueOrDefault(() => Item.Comments);


            // UID is the Exchange ID, the same value the wrapper exposes as EntryID.
            vcard.UID =
                ValueOrDefault(() => Item.ID);
        }

        #endregion
     /// <summary>
     /// Adapts the NetOffice ExchangeDistributionList to the GalItem and Item wrapper interfaces.
     /// Mail-style members map onto list members: Email1Address to PrimarySmtpAddress, EntryID to
     /// ID and Subject to Name. Item metadata is taken from InternalGalItemWrapper.
     /// </summary>
     public class GalDistributionListItemWrapper : ExchangeDistributionList, GalItem.IGalItemWrapper, Item.IItemWrapper
     {
        /// <summary>
        /// The argument must be a NetOffice.COMObject; any other type fails the cast with
        /// InvalidCastException before the wrapper exists.
        /// </summary>
        public GalDistributionListItemWrapper(object item) : base((NetOffice.COMObject)item)
        {
        }

        public string Email1Address 
        {
            get { return PrimarySmtpAddress; }
        }

        public string EntryID
        {
            get { return ID;  }
        }

        public string Subject
        {
            get { return Name; }
        }

        /// <summary>
        /// The metadata properties from here down to Importance return the same constants for every
        /// list, so two lists never differ in dates, message class, download state, size,
        /// categories, sensitivity or importance.
        /// </summary>
        public DateTime LastModificationTime
        {
            get { return InternalGalItemWrapper.LastModificationTime; }
        }

        public DateTime CreationTime
        {
            get { return InternalGalItemWrapper.CreationTime; }
        }

        public string MessageClass
        {
            get { return InternalGalItemWrapper.MessageClass; }
        }

        public OlDownloadState DownloadState
        {
            get
            {
                return InternalGalItemWrapper.DownloadState;
            }
        }

        public int Size
        {
            get
            {
                return InternalGalItemWrapper.Size;
            }
        }

        public string Categories
        {
            get
            {
                return InternalGalItemWrapper.Categories;
            }
        }

        public OlSensitivity Sensitivity
        {
            get
            {
                return InternalGalItemWrapper.Sensitivity;
            }
        }

        public OlImportance Importance
        {
            get
            {
                return InternalGalItemWrapper.Importance;
            }
        }

        /// <summary>
        /// Explicit interface members forward to the inherited NetOffice members, so callers going
        /// through IGalItemWrapper or IItemWrapper see the same Name, Parent, PropertyAccessor and
        /// Session members as callers using the class directly.
        /// </summary>
        string GalItem.IGalItemWrapper.Name
        {
            get
            {
                return base.Name;
            }
        }

        object Item.IItemWrapper.Parent
        {
            get { return base.Parent; }
        }

        PropertyAccessor Item.IItemWrapper.PropertyAccessor
        {
            get
            {
                return base.PropertyAccessor;
            }
        }

        _NameSpace Item.IItemWrapper.Session
        {
            get
            {
                return base.Session;
            }
        }
    }
    }
}
