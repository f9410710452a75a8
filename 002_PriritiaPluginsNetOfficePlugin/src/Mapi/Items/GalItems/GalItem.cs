using System;
using System.IO;
using Priritia.Common.Definitions.Fields.Types;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Library;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Libs.VCard;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using Interop.IndexingPlugins;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items.GalItems
{
    /// <summary>
    /// Base for global address list entries exposed as contact items. Every entry reports the same
    /// fixed location, has no parent folder and never has attachments.
    /// </summary>
    public abstract class GalItem : Item
    {
        private const int EmailtypeOutlook = 0;
        private const string GalLocation = "Global Address List";

        /// <summary>
        /// Optional owning address entry, released together with this item in Dispose. It may be
        /// null, as GalAddressEntry always passes null.
        /// </summary>
        private readonly AddressEntry m_parent;

        protected GalItem(AddressEntry parent, Session session, StoreId storeId)
            : base(session, storeId)
        {
            m_parent = parent;
        }

        /// <summary>
        /// The primary e-mail address
        /// </summary>
        public virtual string Email1Address
        {
            get
            {
                try
                {
                    return GalItemWrapper.Email1Address;
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    // When the handler returns true the original COM exception is rethrown
                    // unchanged. Otherwise it is wrapped so callers see an OutlookMapiException
                    // carrying the logging properties.
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }


        /// <summary>
        /// The Subject of the Item
        /// </summary>
        public override string Subject
        {
            get
            {
                try
                {
                    return GalItemWrapper.Name;
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// Does the item have attachments?
        /// </summary>
        /// <returns>Always false for GalItems, because they cannot have attachments.</returns>
        public override bool HasAttachments
        {
            get
            {
                return false; // GalItem never have attachments
            }
        }

        /// <summary>
        /// Path, location of the item, shown to the user.
        /// </summary>
        public override DisplayString DisplayPath
        {
            get
            {
                try
                {
                    // Both DisplayPath and DisplayLocation come from the fixed GalLocation
                    // constant, so the path and the location shown to the user always match.
                    return DisplayLocation;
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// Path, location of the item. Always the Global Address List.
        /// </summary>
        public override string Location
        {
            get
            {
                try
                {
                    // The fixed string makes no COM call, so this handler can't be reached. It is
                    // kept only to match the other properties.
                    return GalLocation;
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// Location in a pretty manner.
        /// </summary>
        public override DisplayString DisplayLocation
        {
            get
            {
                try
                {
                    return DisplayString.Wrap(GalLocation);
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public override string DisplayName
        {
            get
            {
                try
                {
                    return GalItemWrapper.Name;
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public override Folder ParentFolder
        {
            get
            {
                try
                {
                    // A global address list entry doesn't live in a mail folder, so callers must
                    // cope with a null parent folder.
                    return null;
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// The specific GalItem wrapper.
        /// </summary>
        protected IGalItemWrapper GalItemWrapper
        {
            get
            {
                // Returns null if a subclass's ItemWrapper doesn't implement IGalItemWrapper, and
                // every member that reads it would then throw NullReferenceException.
                return ItemWrapper as IGalItemWrapper;
            }
        }

        public override void Dispose(bool disposing)
        {
            // The base is disposed first and the parent entry afterwards. The parent is released
            // even when disposing is false.
            base.Dispose(disposing);

            if (m_parent != null)
            {
                m_parent.Dispose();
            }
        }

        /// <summary>
        /// Returns a stream that contains the content of the item, ready to be consumed.
        /// </summary>
        /// <returns>A stream ready to be consumed.</returns>
        public override Stream ContentStream()
        {
            VCard vcard = new VCard();
            PushInto(vcard);

            // The temporary file is handed to TempFileStream, so this method never deletes the
            // file itself.
            string filepath = Path.GetTempFileName();
            vcard.ToFile(filepath);

            return new TempFileStream(filepath);
        }

        /// <summary>
        /// Pushes content and properties of the item in a property list.
        /// </summary>
        /// <param name="outputProperties">The output property list.</param>
        /// <param name="extractionElseSource">Indicates if the properties are configured for
        /// the plugin being used as a source or an extractor.</param>
        public override void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            base.PushInto(outputProperties, extractionElseSource);

            try
            {
                // The contact properties are added only when the plugin acts as a source.
                // Extraction gets just the base properties.
                if (!extractionElseSource)
                {
                    // Each value is passed as a lambda, so a getter such as Email1Address is read
                    // inside SafeAddProperty and not here.
                    outputProperties.SafeAddProperty("internal_contactclass", () => 2, () => LoggingProperties);
                    outputProperties.SafeAddProperty("contacttype", () => EmailtypeOutlook, () => LoggingProperties);
                    outputProperties.SafeAddProperty("email1", () => Email1Address, () => LoggingProperties);
                    outputProperties.SafeAddProperty("title", () => DisplayName, () => LoggingProperties);
                    outputProperties.SafeAddProperty("fullname", () => DisplayName, () => LoggingProperties);
                    // Marks the contact as remote, meaning it comes from the server address list
                    // and not from a local contacts folder.
                    outputProperties.SafeAddProperty("isremote", () => true, () => LoggingProperties);
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // COM failures the handler doesn't rethrow are only logged. Properties added
                // before the failure stay in the list.
                if (MapiExceptionHandler.Handle(ex, null, LoggingProperties))
                {
                    throw;
                }

                // This MapiException type has to be ignored, but some document information was collected.
                ex.Handle(Logger.Level.Error, "Failed to add some properties.", LoggingProperties);
            }
        }

        /// <summary>
        /// Pushes data from this object into documentInfo.
        /// Do not use to push user properties.
        /// </summary>
        /// <param name="documentInfo">The document information</param>
        public override void PushInto(IDocumentInfo documentInfo)
        {
            try
            {
                // Set any new/distinctive fields that are appropriate.
                documentInfo.Hash = Hash;
                // Address entries carry no meaningful date, so the minimum value is reported.
                documentInfo.Date = DateTime.MinValue;
                documentInfo.ContentType = MessageClass;
                // The vCard content is built from the entry alone, so sub-documents aren't
                // reported as volatile.
                documentInfo.VolatileSubDocuments = false;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }

                throw new OutlookMapiException(e).Describe(LoggingProperties);
            }
        }

        /// <summary>
        /// Pushes content and properties of the item directly in a document content stream.
        /// </summary>
        /// <param name="outputContentStream">The output stream in which the contents need to be sent.</param>
        /// <param name="outputType">The type of content stream required.</param>
        public override void PushInto(Stream outputContentStream, DocumentContentType outputType)
        {
            VCard vcard = new VCard();
            PushInto(vcard);
            vcard.ToStream(outputContentStream);
        }

        /// <summary>
        /// Opens the details of the item.
        /// </summary>
        public void Open()
        {
            // The session and the looked-up entry are COM wrappers, and both are disposed after
            // the dialog call. The entry is fetched again by its ID instead of using the wrapped
            // instance.
            using (_NameSpace sess = GalItemWrapper.Session)
            {
                using (AddressEntry entry = sess.GetAddressEntryFromID(GalItemWrapper.EntryID))
                {
                    // Zero is passed as the parent window handle for the details dialog.
                    entry.Details(0);
                }
            }
        }

        /// <summary>
        /// Method used to declare a new instance of the right class of Attachments.
        /// </summary>
        /// <returns></returns>
        protected internal override Attachments GetAttachments()
        {
            return new Attachments();
        }

        /// <summary>
        /// Each value goes through ValueOrDefault, so a failing getter gives a default instead of
        /// aborting the whole vCard. The full name goes only into the first Name component, and the
        /// other four components stay empty.
        /// </summary>
        protected virtual void PushInto(VCard vcard)
        {

            vcard.FormattedName = ValueOrDefault(() => DisplayName);
            vcard.Name = new Libs.VCard.Name(ValueOrDefault(() => GalItemWrapper.Name), string.Empty, string.Empty, string.Empty, string.Empty);
            vcard.Title = ValueOrDefault(() => DisplayName);

            // The single address is stored as the preferred e-mail address of the vCard.
            vcard.EmailAddresses.Add(Libs.VCard.EmailAddressType_enum.Preferred, ValueOrDefault(() => GalItemWrapper.Email1Address));
        }

        /// <summary>
        /// Gets the the internal value of the attachment.
        /// </summary>
        /// <param name="attachmentId">The attachment Id to retrieve.</param>
        /// <returns>The internal attachment object.</returns>
        protected override NetOffice.OutlookApi.Attachment GetInternalAttachment(AttachmentId attachmentId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Interface used to group methods or properties specific to a GalItemWrapper.
        /// </summary>
        public interface IGalItemWrapper : Item.IItemWrapper
        {
            string Name
            {
                get;
            }

            string Email1Address
            {
                get;
            }
        }
    }
}
