/*
 * Represents an Exchange user from the global address list as a GalItem, exposing contact fields
 * and writing them into property lists and vCards. Each public getter reads the wrapped
 * ExchangeUser through GalUserItemWrapper and routes COM failures to MapiExceptionHandler. Errors
 * it flags are rethrown unchanged and the rest become OutlookMapiException, except for the fax
 * number, which reads a raw MAPI property and returns null instead. PushInto with a PropertyList
 * calls the base push and then, in source mode only, adds thirteen contact entries built from
 * those getters. The vCard override reads Item directly through ValueOrDefault, and the nested
 * wrapper maps ExchangeUser onto the shared GAL item interfaces.
 */
using System;
using System.IO;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Library.Exception;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using NetOffice.OutlookApi;
using Priritia.Plugins.NetOfficePlugin.Libs.VCard;
using Priritia.Plugins.NetOfficePlugin.Sources;
using IDocumentInfo = Interop.IndexingPlugins.IDocumentInfo;
using NetOffice.OutlookApi.Enums;
using PropertyList = Priritia.Common.Library.COM.PropertyList;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items.GalItems
{
    internal class GalUser : GalItem, IGalSourceItem
    {
        #region Constructors.

        // Internal constructor.
        protected internal GalUser(AddressEntry parent, ExchangeUser item, Session session, StoreId storeId)
            : base(parent, session, storeId)
        {
            // The user is reachable only through this wrapper, while the parent AddressEntry is
            // handed to GalItem. Item has a private setter and is set only here, so it does not
            // change after construction.
            Item = new GalUserItemWrapper(item);
        }

        #endregion

        #region Public properties.

        public string FirstName
        {
            get
            {
                // Every contact getter below except BusinessFaxNumber follows this pattern. A
                // COMException is passed to MapiExceptionHandler.Handle. When Handle returns true,
                // the original exception is rethrown with its stack intact. Otherwise it is
                // wrapped in OutlookMapiException and described with this item's logging
                // properties.
                try
                {
                    return Item.FirstName;
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(exception).Describe(LoggingProperties);
                }
            }
        }

        public string LastName
        {
            get
            {
                try
                {
                    return Item.LastName;
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(exception).Describe(LoggingProperties);
                }
            }
        }

        public string MobileTelephoneNumber
        {
            get
            {
                try
                {
                    return Item.MobileTelephoneNumber;
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(exception).Describe(LoggingProperties);
                }
            }
        }


        public string BusinessTelephoneNumber
        {
            get
            {
                try
                {
                    return Item.BusinessTelephoneNumber;
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(exception).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// Virtual, so a subclass can replace the lookup, and read by MAPI property tag rather than
        /// through an ExchangeUser member. Unlike the other getters, a COM failure that the handler
        /// does not flag yields null instead of an exception.
        /// </summary>
        public virtual string BusinessFaxNumber
        {
            get
            {
                // Declared outside the try so the finally block can dispose it. If fetching the
                // accessor throws, it stays null and nothing is disposed.
                PropertyAccessor propertyAccessor = null;
                try
                {
                    propertyAccessor = ItemWrapper.PropertyAccessor;
                    // The value comes back as object. A null result is passed through as null, and
                    // anything else is cast to string.
                    object value = propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3A24001E");
                    return value != null ? (string) value : null;
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, null, LoggingProperties))
                    {
                        throw;
                    }
                    // This null reaches the vCard code, which turns it into an empty string, and
                    // the property list, which receives it under workfax.
                    return null;
                }
                finally
                {
                    // Runs after a normal return and after a swallowed COM error alike, so each
                    // accessor obtained here is disposed once per read.
                    if (propertyAccessor != null)
                    {
                        propertyAccessor.Dispose();
                    }
                }
            }
        }


        public string OfficeLocation
        {
            get
            {
                try
                {
                    return Item.OfficeLocation;
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(exception).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// The getters from here to BusinessAddressCity rename ExchangeUser fields: PostalCode,
        /// StateOrProvince, StreetAddress and City supply the business address parts.
        /// </summary>
        public string BusinessAddressPostalCode
        {
            get
            {
                try
                {
                    return Item.PostalCode;
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(exception).Describe(LoggingProperties);
                }
            }
        }

        public string BusinessAddressState
        {
            get
            {
                try
                {
                    return Item.StateOrProvince;
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(exception).Describe(LoggingProperties);
                }
            }
        }

        public string BusinessAddressStreet
        {
            get
            {
                try
                {
                    return Item.StreetAddress;
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(exception).Describe(LoggingProperties);
                }
            }
        }

        public string BusinessAddressCity
        {
            get
            {
                try
                {
                    return Item.City;
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(exception).Describe(LoggingProperties);
                }
            }
        }

        public string Company
        {
            get
            {
                try
                {
                    return Item.CompanyName;
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(exception).Describe(LoggingProperties);
                }
            }
        }

        public string JobTitle
        {
            get
            {
                try
                {
                    return Item.JobTitle;
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(exception).Describe(LoggingProperties);
                }
            }
        }

        public string Comments
        {
            get
            {
                try
                {
                    return Item.Comments;
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    if (MapiExceptionHandler.Handle(exception, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(exception).Describe(LoggingProperties);
                }
            }
        }

        #endregion

        #region Public methods.

        /// <summary>
        /// ContentStream and the document-info and stream pushes below only call GalItem, so the
        /// base class produces these outputs for a user.
        /// </summary>
        public override Stream ContentStream()
        {
            return base.ContentStream();
        }

        /// <summary>
        /// "Downloads" the gal item in the outputProperties PropertyList.
        /// </summary>
        /// <param name="outputProperties">The properties of the item to be downloaded</param>
        /// <param name="extractionElseSource">
        /// Specifies if it's for an extraction or a source download.
        /// </param>
        public override void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            base.PushInto(outputProperties, extractionElseSource);

            try
            {
                // Contact fields are added only when extractionElseSource is false, that is, for a
                // source download. An extraction receives only what GalItem pushed above.
                if (!extractionElseSource)
                {
                    // Each value is passed as a lambda, so the getter and its COM call run inside
                    // SafeAddProperty rather than here, and the logging properties are deferred
                    // the same way. Keys differ from property names: MobileTelephoneNumber is
                    // stored under phonecell and JobTitle under worktitle.
                    outputProperties.SafeAddProperty("firstname", () => FirstName, () => LoggingProperties);
                    outputProperties.SafeAddProperty("lastname", () => LastName, () => LoggingProperties);
                    outputProperties.SafeAddProperty("phonecell", () => MobileTelephoneNumber, () => LoggingProperties);
                    outputProperties.SafeAddProperty("phonework", () => BusinessTelephoneNumber, () => LoggingProperties);
                    outputProperties.SafeAddProperty("workfax", () => BusinessFaxNumber, () => LoggingProperties);
                    outputProperties.SafeAddProperty("officelocation", () => OfficeLocation, () => LoggingProperties);
                    outputProperties.SafeAddProperty("workaddresspostalcode", () => BusinessAddressPostalCode, () => LoggingProperties);
                    outputProperties.SafeAddProperty("workaddressstate", () => BusinessAddressState, () => LoggingProperties);
                    outputProperties.SafeAddProperty("workaddressstreet", () => BusinessAddressStreet, () => LoggingProperties);
                    outputProperties.SafeAddProperty("workaddresscity", () => BusinessAddressCity, () => LoggingProperties);
                    outputProperties.SafeAddProperty("company", () => Company, () => LoggingProperties);
                    outputProperties.SafeAddProperty("worktitle", () => JobTitle, () => LoggingProperties);
                    outputProperties.SafeAddProperty("notes", () => Comments, () => LoggingProperties);
                }
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                // A COMException that reaches this level is rethrown when the handler flags it.
                // Otherwise it is logged as an error, entries after the failing one are not added,
                // and those already added stay in outputProperties.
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

        #region Overridden protected properties.

        protected internal GalUserItemWrapper Item { get; private set; }

        /// <summary>
        /// Exposes the same wrapper to GalItem as IItemWrapper; BusinessFaxNumber also reads its
        /// PropertyAccessor through this property.
        /// </summary>
        protected override Item.IItemWrapper ItemWrapper
        {
            get { return Item; }
        }
        #endregion

        #region Overridden protected methods.

        protected override void PushInto(VCard vcard)
        {
            // The entry's Address goes in the second value, and street, city, state or province,
            // and postal code fill the fourth to seventh. The third and last values stay empty.
            vcard.Addresses.Add(
                DeliveryAddressType_enum.Preferred,
                ValueOrDefault(() => Item.Address),
                string.Empty,
                ValueOrDefault(() => Item.StreetAddress),
                ValueOrDefault(() => Item.City),
                ValueOrDefault(() => Item.StateOrProvince),
                ValueOrDefault(() => Item.PostalCode),
                string.Empty);

            // E-mail comes from GalItemWrapper.Email1Address, which GalUserItemWrapper maps to
            // PrimarySmtpAddress.
            vcard.EmailAddresses.Add(
                EmailAddressType_enum.Internet,
                ValueOrDefault(() => GalItemWrapper.Email1Address));

            vcard.FormattedName =
                ValueOrDefault(() => Item.Name);

            // Name takes the last name first and the first name second, followed by three empty
            // parts.
            vcard.Name = new Name(
                ValueOrDefault(() => Item.LastName),
                ValueOrDefault(() => Item.FirstName),
                string.Empty,
                string.Empty,
                string.Empty
                );

            vcard.NickName =
                ValueOrDefault(() => Item.Alias);
            vcard.NoteText =
                ValueOrDefault(() => Item.Comments);
            vcard.Organization =
                ValueOrDefault(() => Item.CompanyName);

            vcard.PhoneNumbers.Add(
                PhoneNumberType_enum.Work,
                ValueOrDefault(() => Item.BusinessTelephoneNumber));

            vcard.PhoneNumbers.Add(
                PhoneNumberType_enum.Cellular,
                ValueOrDefault(() => Item.MobileTelephoneNumber));

            // Fax comes from the BusinessFaxNumber property above, not from Item. A null from its
            // error path becomes an empty string before it reaches ValueOrDefault.
            vcard.PhoneNumbers.Add(
                PhoneNumberType_enum.Fax,
                ValueOrDefault(() => BusinessFaxNumber ?? string.Empty));

            vcard.Title =
                ValueOrDefault(() => Item.JobTitle);

            // UID is the Exchange ID, the same value the wrapper exposes as EntryID.
            vcard.UID =
                ValueOrDefault(() => Item.ID);
        }

        #endregion
     /// <summary>
     /// The same adapter as GalDistributionListItemWrapper, but over ExchangeUser. Email1Address
     /// returns PrimarySmtpAddress, EntryID returns ID and Subject returns Name, while item
     /// metadata comes from InternalGalItemWrapper.
     /// </summary>
     public class GalUserItemWrapper : ExchangeUser, GalItem.IGalItemWrapper, Item.IItemWrapper
     {
        /// <summary>
        /// The item must be a NetOffice.COMObject, such as the ExchangeUser passed to GalUser;
        /// other types fail the cast with InvalidCastException.
        /// </summary>
        public GalUserItemWrapper(object item) : base((NetOffice.COMObject)item)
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
        /// Dates, message class, download state, size, categories, sensitivity and importance are
        /// constants shared with the distribution list wrapper; for example, Size is -1 and
        /// MessageClass is IPM.Gal for every user.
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
        /// Explicit implementations forward to the inherited ExchangeUser members, so access
        /// through the interfaces and through the class reaches the same members.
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
