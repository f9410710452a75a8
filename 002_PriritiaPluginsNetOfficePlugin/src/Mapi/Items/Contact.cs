/*
 * Presents an Outlook contact, reached through NetOffice's COM wrapper, as a source item whose
 * name, e-mail, phone, fax, address and note fields can be read and pushed into a property list.
 * The constructor wraps the raw COM object in the nested ContactItemWrapper, and that same wrapper
 * also serves the base class through ItemWrapper, so both read one object. The field getters and
 * the print, display and attachment methods all catch COMException the same way:
 * MapiExceptionHandler.Handle decides whether the original is rethrown, and otherwise it is
 * wrapped in OutlookMapiException with this item's logging properties. PushInto hands the getters
 * to the property list as lambdas. ContentStream saves the contact to a temporary file and returns
 * it as a stream.
 */
namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.InteropServices;

    using Priritia.Common.Library;
    using Priritia.Common.Library.COM;
    using Priritia.Common.Library.Exception;
    using Priritia.Plugins.NetOfficePlugin.Mapi;
    using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
    using Priritia.Plugins.NetOfficePlugin.Types.Uri;
    using Priritia.Utils.String;

    using NetOffice.OutlookApi;

    /// <summary>
    /// Outlook contact source item
    /// </summary>
    /// <seealso cref="Sources.IContactSourceItem" />
    internal class Contact : Item, Priritia.Plugins.NetOfficePlugin.Sources.IContactSourceItem
    {
        /// <summary>
        /// Contact type value of Outlook contacts
        /// </summary>
        private const int EmailtypeOutlook = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="Contact" /> class.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="session">The session.</param>
        /// <param name="storeId">The store id.</param>
        protected internal Contact(NetOffice.COMObject item, Session session, StoreId storeId)
                : base(session, storeId)
        {
            // The wrapper is the only source of contact data for this instance; Item has a private
            // setter, so the constructor is the only place it is assigned and it stays fixed
            // afterwards.
            this.Item = new ContactItemWrapper(item);
        }

        /// <summary>
        /// Gets the companies.
        /// </summary>
        /// <returns>The companies.</returns>
        public IList<string> Company
        {
            get
            {
                try
                {
                    // The Companies text is split by an extension from the imported utility
                    // namespaces, and RemoveEmptyEntries keeps empty pieces out of the returned
                    // list.
                    return this.Item.Companies.Split(StringSplitOptions.RemoveEmptyEntries);
                }
                catch (COMException e)
                {
                    // Handle decides how a COM failure surfaces: when it returns true the original
                    // COMException is rethrown unchanged; when it returns false the error is
                    // wrapped in OutlookMapiException and described with this item's logging
                    // properties before being thrown.
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        // A bare throw keeps the original exception object and its stack trace,
                        // which wrapping would replace.
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// Returns Outlook's first e-mail address as stored, with no fallback to the second or
        /// third address when it is empty.
        /// </summary>
        public string Email1Address
        {
            get
            {
                try
                {
                    return this.Item.Email1Address;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// The second and third addresses are read independently, so any of the three may be empty
        /// while the others are set.
        /// </summary>
        public string Email2Address
        {
            get
            {
                try
                {
                    return this.Item.Email2Address;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string Email3Address
        {
            get
            {
                try
                {
                    return this.Item.Email3Address;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string HomeFaxNumber
        {
            get
            {
                try
                {
                    // A null or empty home fax falls back to the other fax number. For example,
                    // home fax "" and other fax "555-0100" returns "555-0100". When the home fax
                    // is set, it is read from COM twice: once for the test and once for the
                    // result.
                    return !string.IsNullOrEmpty(this.Item.HomeFaxNumber) ? this.Item.HomeFaxNumber : this.Item.OtherFaxNumber;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string WorkFaxNumber
        {
            get
            {
                try
                {
                    // This uses the same fallback as the home fax and shares the same other fax
                    // number. A contact that has only an other fax therefore reports that one
                    // number as both home fax and work fax.
                    return !string.IsNullOrEmpty(this.Item.BusinessFaxNumber) ? this.Item.BusinessFaxNumber : this.Item.OtherFaxNumber;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// The name parts are returned as Outlook holds them. The full name pushed by PushInto
        /// comes from DisplayName instead.
        /// </summary>
        public string FirstName
        {
            get
            {
                try
                {
                    return this.Item.FirstName;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string MiddleName
        {
            get
            {
                try
                {
                    return this.Item.MiddleName;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string LastName
        {
            get
            {
                try
                {
                    return this.Item.LastName;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// Phone getters return the stored text unchanged, with no format normalising and no
        /// fallback between home, mobile and business numbers.
        /// </summary>
        public string HomeTelephoneNumber
        {
            get
            {
                try
                {
                    return this.Item.HomeTelephoneNumber;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string MobileTelephoneNumber
        {
            get
            {
                try
                {
                    return this.Item.MobileTelephoneNumber;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string BusinessTelephoneNumber
        {
            get
            {
                try
                {
                    return this.Item.BusinessTelephoneNumber;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// BusinessHomePage and WebPage are two separate Outlook fields. PushInto sends them under
        /// different keys, workwebpage and webpage.
        /// </summary>
        public string BusinessHomePage
        {
            get
            {
                try
                {
                    return this.Item.BusinessHomePage;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// The business address parts are read one by one. Each is a separate COM read that can
        /// fail on its own.
        /// </summary>
        public string BusinessAddressCountry
        {
            get
            {
                try
                {
                    return this.Item.BusinessAddressCountry;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string BusinessAddressCity
        {
            get
            {
                try
                {
                    return this.Item.BusinessAddressCity;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string OfficeLocation
        {
            get
            {
                try
                {
                    return this.Item.OfficeLocation;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string BusinessAddressPostalCode
        {
            get
            {
                try
                {
                    return this.Item.BusinessAddressPostalCode;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string BusinessAddressState
        {
            get
            {
                try
                {
                    return this.Item.BusinessAddressState;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string BusinessAddressStreet
        {
            get
            {
                try
                {
                    return this.Item.BusinessAddressStreet;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string JobTitle
        {
            get
            {
                try
                {
                    return this.Item.JobTitle;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string WebPage
        {
            get
            {
                try
                {
                    return this.Item.WebPage;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// The home address parts mirror the business ones above, each read separately from COM.
        /// </summary>
        public string HomeAddressCountry
        {
            get
            {
                try
                {
                    return this.Item.HomeAddressCountry;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string HomeAddressState
        {
            get
            {
                try
                {
                    return this.Item.HomeAddressState;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string HomeAddressPostalCode
        {
            get
            {
                try
                {
                    return this.Item.HomeAddressPostalCode;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string HomeAddressCity
        {
            get
            {
                try
                {
                    return this.Item.HomeAddressCity;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string HomeAddressStreet
        {
            get
            {
                try
                {
                    return this.Item.HomeAddressStreet;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// Unlike the separate parts above, this returns Outlook's whole home address text in one
        /// value.
        /// </summary>
        public string HomeAddress
        {
            get
            {
                try
                {
                    return this.Item.HomeAddress;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// This is the business counterpart of HomeAddress: the whole address text rather than its
        /// parts.
        /// </summary>
        public string BusinessAddress
        {
            get
            {
                try
                {
                    return this.Item.BusinessAddress;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        public string Comments
        {
            get
            {
                try
                {
                    // The contact body with leading and trailing whitespace removed. For example,
                    // "\r\n Call back \r\n" becomes "Call back", and a body of only blank lines
                    // becomes an empty string.
                    return this.Item.Body.Trim();
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// Assigned only by the constructor. This class reads contact fields through it, and the
        /// base class reaches the same object as ItemWrapper.
        /// </summary>
        protected internal ContactItemWrapper Item { get; private set; }


        protected override IItemWrapper ItemWrapper
        {
            // Returning the same wrapper lets the base class read the common fields through the
            // IItemWrapper members defined at the end of this class.
            get { return this.Item; }
        }

        public override void PrintOut()
        {
            try
            {
                // Printing is delegated to Outlook; a failure follows the same Handle-or-wrap rule
                // as the getters.
                this.Item.PrintOut();
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                {
                    throw;
                }

                throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
            }
        }

        public override Stream ContentStream()
        {
            // GetTempFileName creates an empty file with a unique name. SaveAs is therefore given
            // a path that already exists.
            string fileName = Path.GetTempFileName();
            try
            {
                this.Item.SaveAs(fileName);
            }
            catch
            {
                // Any failure during the save, COM or not, deletes the temporary file before
                // rethrowing, so a failed save leaves no file behind.
                File.Delete(fileName);
                throw;
            }
            // On success the file name passes to TempFileStream, which holds the file from here
            // on. As with any Stream, the caller should dispose what it receives.
            return new TempFileStream(fileName);
        }
        
        /// <summary>
        /// Adds specific properties about the underlying sourceItem to the specified property list.
        /// </summary>
        /// <param name="outputProperties">The property list to fill.</param>
        /// <param name="extractionElseSource">Whether we fill the source item
        /// properties or the extraction item properties.</param>
        public override void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            // The base properties are added first, in both the source and the extraction case.
            base.PushInto(outputProperties, extractionElseSource);
            try
            {
                // Contact fields are added only in the extraction case. For source properties,
                // only what the base added is pushed.
                if (extractionElseSource)
                {
                    // Both the class key and the type key get the constant 0 from
                    // EmailtypeOutlook. Each value is passed as a lambda, so the getter, and its
                    // COM read, runs inside SafeAddProperty rather than here.
                    outputProperties.SafeAddProperty("internal_contactclass", () => EmailtypeOutlook, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("contacttype", () => EmailtypeOutlook, () => this.LoggingProperties);

                    outputProperties.SafeAddProperty("email1", () => this.Email1Address, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("email2", () => this.Email2Address, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("email3", () => this.Email3Address, () => this.LoggingProperties);

                    // The fax keys receive the fallback results. When only the other fax is set,
                    // both keys carry the same number.
                    outputProperties.SafeAddProperty("homefax", () => this.HomeFaxNumber, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("workfax", () => this.WorkFaxNumber, () => this.LoggingProperties);

                    // fullname comes from the base class's DisplayName, not from joining the
                    // first, middle and last names added next.
                    outputProperties.SafeAddProperty("fullname", () => this.DisplayName, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("firstname", () => this.FirstName, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("midname", () => this.MiddleName, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("lastname", () => this.LastName, () => this.LoggingProperties);

                    outputProperties.SafeAddProperty("phonehome", () => this.HomeTelephoneNumber, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("phonecell", () => this.MobileTelephoneNumber, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("phonework", () => this.BusinessTelephoneNumber, () => this.LoggingProperties);

                    outputProperties.SafeAddProperty("workwebpage", () => this.BusinessHomePage, () => this.LoggingProperties);
                    // company receives the list produced by Company, not a single string.
                    outputProperties.SafeAddProperty("company", () => this.Company, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("workaddresscountry", () => this.BusinessAddressCountry, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("workaddresscity", () => this.BusinessAddressCity, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("officelocation", () => this.OfficeLocation, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("workaddresspostalcode", () => this.BusinessAddressPostalCode, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("workaddressstate", () => this.BusinessAddressState, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("workaddressstreet", () => this.BusinessAddressStreet, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("worktitle", () => this.JobTitle, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("webpage", () => this.WebPage, () => this.LoggingProperties);

                    outputProperties.SafeAddProperty("homeaddresscountry", () => this.HomeAddressCountry, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("homeaddressstate", () => this.HomeAddressState, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("homeaddresspostalcode", () => this.HomeAddressPostalCode, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("homeaddresscity", () => this.HomeAddressCity, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("homeaddressstreet", () => this.HomeAddressStreet, () => this.LoggingProperties);
                    // The display keys carry the whole address text, next to the separate street,
                    // city, state, postal code and country keys above.
                    outputProperties.SafeAddProperty("homeaddressdisplay", () => this.HomeAddress, () => this.LoggingProperties);
                    outputProperties.SafeAddProperty("workaddressdisplay", () => this.BusinessAddress, () => this.LoggingProperties);

                    // notes carries the trimmed body from Comments.
                    outputProperties.SafeAddProperty("notes", () => this.Comments, () => this.LoggingProperties);
                }
            }
            catch (COMException e)
            {
                // A COMException that reaches here stops the remaining additions. If Handle
                // returns true, it is rethrown. Otherwise it is logged as a warning and the method
                // returns normally, and the properties added before the failure stay in the list.
                if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                {
                    throw;
                }

                e.Handle(Common.Logging.Logger.Level.Warn, "Failed to add some properties.", this.LoggingProperties);
            }
        }

        public override void PushInto(Interop.IndexingPlugins.IDocumentInfo documentInfo)
        {
            // No contact-specific document info is added; everything comes from the base
            // implementation.
            base.PushInto(documentInfo);
        }

        /// <summary>
        /// Nothing is written to the output stream for a contact. The body is exposed only through
        /// the notes property added in the method above.
        /// </summary>
        public override void PushInto(Stream outputContentStream, Common.Definitions.SearchPlatform.DocumentContentType outputType)
        {
        }

        public override void Display(object modal)
        {
            try
            {
                // modal is passed straight through to Outlook's Display.
                this.Item.Display(modal);
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                {
                    throw;
                }

                throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
            }
        }

        protected internal override Attachments GetAttachments()
        {
            try
            {
                // The COM attachment collection is wrapped together with this contact, which is
                // passed in as the second argument.
                return new Attachments(this.Item.Attachments, this);
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                {
                    throw;
                }

                throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
            }
        }

        protected override NetOffice.OutlookApi.Attachment GetInternalAttachment(AttachmentId attachmentId)
        {
            try
            {
                // Outlook's Attachments collection is indexed from 1, so attachmentId.Index must
                // follow that numbering.
                return this.Item.Attachments[attachmentId.Index];
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, this.LoggingProperties))
                {
                    throw;
                }
                throw new OutlookMapiException(e).Describe(this.LoggingProperties, false);
            }
        }

        /// <summary>
        /// Adapts the NetOffice contact to IItemWrapper through explicit interface members. Each
        /// member forwards to the inherited ContactItem property of the same name, giving the base
        /// class one view of the fields that Outlook items share.
        /// </summary>
        public class ContactItemWrapper : NetOffice.OutlookApi.ContactItem, IDisposable, IItemWrapper
        {
            /// <summary>
            /// The argument must be a NetOffice.COMObject; any other type fails the cast with
            /// InvalidCastException.
            /// </summary>
            public ContactItemWrapper(object item) : base((NetOffice.COMObject)item) { }

            /// <summary>
            /// Each explicit member reads the inherited property when it is called, and nothing is
            /// stored in the wrapper, so every read reflects the item's current state.
            /// </summary>
            string IItemWrapper.EntryID { get { return this.EntryID; } }
            object IItemWrapper.Parent { get { return this.Parent; } }
            string IItemWrapper.Subject { get { return this.Subject; } }
            PropertyAccessor IItemWrapper.PropertyAccessor { get { return this.PropertyAccessor; } }
            _NameSpace IItemWrapper.Session { get { return this.Session; } }
            DateTime IItemWrapper.LastModificationTime { get { return this.LastModificationTime; } }
            DateTime IItemWrapper.CreationTime { get { return this.CreationTime; } }
            string IItemWrapper.MessageClass { get { return this.MessageClass; } }
            NetOffice.OutlookApi.Enums.OlDownloadState IItemWrapper.DownloadState { get { return this.DownloadState; } }
            /// <summary>
            /// Size is passed through as Outlook reports it; no conversion is applied here.
            /// </summary>
            int IItemWrapper.Size { get { return this.Size; } }
            string IItemWrapper.Categories { get { return this.Categories; } }
            NetOffice.OutlookApi.Enums.OlSensitivity IItemWrapper.Sensitivity { get { return this.Sensitivity; } }
            NetOffice.OutlookApi.Enums.OlImportance IItemWrapper.Importance { get { return this.Importance; } }
        }
    }
}
