/*
 * Wraps one Outlook item, reached through the IItemWrapper a subclass supplies, and turns its COM
 * properties into the plugin's own types for indexing: text, IDs, UTC dates, categories,
 * sensitivity, folder paths, a hash and attachments. Almost every COM read is guarded the same
 * way: MapiExceptionHandler.Handle decides whether the COMException is rethrown as is, or else it
 * is wrapped in an OutlookMapiException described with LoggingProperties. The parent folder is
 * resolved once and kept in ParentFolderCache, which DisplayPath, ItemUri, DisplayLocation and the
 * PushInto overloads share, and which Dispose releases with the wrapper. The PushInto overloads
 * fill an IDocumentInfo or a PropertyList, and PushSubDocumentsInto and GetSubDocument hand
 * attachments on as sub-documents.
 */
namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;

    using Priritia.Common.Definitions.Fields;
    using static Priritia.Common.Definitions.Fields.Fields;
    using Priritia.Common.Definitions.Fields.Types;
    using Priritia.Common.Library.COM;
    using Priritia.Common.Library.Exception;
    using Priritia.Common.Library.System.Strings;
    using Priritia.Common.Logging;
    using Priritia.Plugins.NetOfficePlugin.Mapi.Items.GalItems;
    using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
    using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
    using Priritia.Plugins.NetOfficePlugin.Types.Uri;
    using Priritia.Utils.String;

    using Interop.IndexingPlugins;

    using NetOffice.OutlookApi.Enums;

    using MAPIFolder = NetOffice.OutlookApi.MAPIFolder;

    /// <summary>
    /// Abstract base for the item kinds; a subclass must provide ItemWrapper, GetAttachments and
    /// GetInternalAttachment, and may override the virtual members, most of which read straight
    /// through the wrapper.
    /// </summary>
    [SuppressMessage(
        "Microsoft.Naming", 
        "CA1724:TypeNamesShouldNotMatchNamespaces", 
        Justification = "This is the parent class of all the classes having the same name within this namespace.")]
    [SuppressMessage(
        "Microsoft.Maintainability", 
        "CA1506:AvoidExcessiveClassCoupling", 
        Justification = "This class is highly used to process Outlook items.")]
    public abstract class Item : IDisposable
    {
        /// <summary>
        /// The "Common" MAPI schema ID.
        /// </summary>
        internal const string CommonSchemaId = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/";

        /// <summary>
        /// The "Properties" MAPI schema ID.
        /// </summary>
        internal const string PropertiesSchemaId = "http://schemas.microsoft.com/mapi/proptag/";

        /// <summary>
        /// The "null" date time.
        /// </summary>
        public static readonly DateTime NullDateTime = new DateTime(4501, 1, 1, 0, 0, 0);

        /// <summary>
        /// Common view of an Outlook item that the base class reads; disposing it is part of
        /// Dispose(bool), so it owns whatever it wraps.
        /// </summary>
        public interface IItemWrapper : IDisposable
        {
            #region Properties

            string EntryID { get; }

            /// <summary>
            /// Typed as object because the code tests it at run time for a folder, a store or
            /// another item.
            /// </summary>
            object Parent { get; }

            string Subject { get; }

            NetOffice.OutlookApi.PropertyAccessor PropertyAccessor { get; }

            NetOffice.OutlookApi._NameSpace Session { get; }

            /// <summary>
            /// Both dates are compared with NullDateTime, which the getters treat as "no value" and
            /// map to DateTime.MinValue.
            /// </summary>
            DateTime LastModificationTime { get; }

            DateTime CreationTime { get; }

            string MessageClass { get; }

            /// <summary>
            /// Only olHeaderOnly makes IsHeaderOnly true, and that flag feeds into Hash.
            /// </summary>
            OlDownloadState DownloadState { get; }

            int Size { get; }

            /// <summary>
            /// One string for all categories; the Categories getter splits it into a list.
            /// </summary>
            string Categories { get; }

            OlSensitivity Sensitivity { get; }

            OlImportance Importance { get; }

            #endregion Properties
        }

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="Item"/> class.</summary>
        /// <param name="session">The parent <see cref="Session"/>.</param>
        /// <param name="storeId">The parent <see cref="StoreId"/>.</param>
        protected Item(Session session, StoreId storeId)
        {
            // Only the session and the store ID are kept, so Store has to be looked up from them
            // on each access.
            Session = session;
            StoreId = storeId;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Supplied by the subclass; every getter goes through it, and Dispose checks it for null
        /// before disposing.
        /// </summary>
        protected abstract IItemWrapper ItemWrapper { get; }

        /// <summary>
        /// Returns a disposable collection indexed from 1 to Count, as the loops in HasAttachments
        /// and PushSubDocumentsInto use it.
        /// </summary>
        protected internal abstract Attachments GetAttachments();

        /// <summary>
        /// Raw COM attachment for an ID; GetAttachment wraps it together with this item, the
        /// session and the store ID.
        /// </summary>
        protected abstract NetOffice.OutlookApi.Attachment GetInternalAttachment(AttachmentId attachmentId);

        #endregion Properties

        /// <summary>Gets the parent <see cref="Store"/>.</summary>
        /// <value>The parent <see cref="Store"/>.</value>
        public Store Store
        {
            // Not cached: each read asks the session again for the store matching StoreId.
            get { return Session.GetStoreFromId(StoreId); }
        }

        /// <summary>
        /// Gets the parent <see cref="Session"/>.
        /// </summary>
        protected internal Session Session { get; private set; }

        /// <summary>
        /// Gets the store ID.
        /// </summary>
        protected internal StoreId StoreId { get; private set; }

        /// <summary>
        /// Gets the item subject.
        /// </summary>
        /// <value>The subject of the <see cref="MailItem"/>.</value>
        public virtual string Subject
        {
            get
            {
                try
                {
                    return ItemWrapper.Subject;
                }
                catch (COMException comException)
                {
                    // When Handle returns true the original COMException is rethrown unchanged;
                    // otherwise it becomes an OutlookMapiException carrying this item's
                    // LoggingProperties. The getters below repeat this same pattern.
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// Gets the item unique ID.
        /// </summary>
        public virtual ItemId ItemId
        {
            get
            {
                try
                {
                    // The item's EntryID is its ID; a new ItemId object is built on each read.
                    return new ItemId(ItemWrapper.EntryID);
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// Gets the message class of this item.
        /// </summary>
        public virtual string MessageClass
        {
            get
            {
                try
                {
                    return ItemWrapper.MessageClass;
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is header only.
        /// </summary>
        /// <value><c>true</c> if this instance is header only; otherwise, <c>false</c>.</value>
        public virtual bool IsHeaderOnly
        {
            get
            {
                try
                {
                    // Any other download state, including a full download, gives false.
                    return ItemWrapper.DownloadState == OlDownloadState.olHeaderOnly;
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// Gets the item display path.
        /// </summary>
        public virtual DisplayString DisplayPath
        {
            get
            {
                try
                {
                    // Built from the parent folder's DisplayLocation plus the item subject, unlike
                    // DisplayLocation, which appends the folder name. ParentFolder is read up to
                    // three times, but after the first read it comes from the cache. Without a
                    // folder or folder location the path is an empty DisplayString. An
                    // OutlookMapiException from ParentFolder passes through, because only
                    // COMException is caught.
                    return ParentFolder != null && ParentFolder.DisplayLocation != null
                        ? ParentFolder.DisplayLocation.Combine(ItemWrapper.Subject)
                        : DisplayString.Wrap(string.Empty);
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>Gets the item URI.</summary>
        /// <value>The <see cref="Uri"/> of the item.</value>
        public ItemUri ItemUri
        {
            get
            {
                try
                {
                    // No parent folder gives a null URI instead of an exception.
                    if (ParentFolder == null)
                    {
                        return null;
                    }

                    // The item URI combines the folder URI with the item ID, so it changes if the
                    // item moves to another folder.
                    return new ItemUri(ParentFolder.FolderUri, ItemId);
                }
                catch (OutlookMapiException o)
                {
                    // ParentFolder and ItemId turn handled COM failures into OutlookMapiException;
                    // here these are logged at Info level and the URI becomes null.
                    o.Handle(Logger.Level.Info, "Failed to access ParentFolder property.", LoggingProperties);
                    return null;
                }
            }
        }

        /// <summary>Gets the sender of the item.</summary>
        /// <value>The <see cref="Sender"/> of the item.</value>
        public Sender Sender
        {
            get
            {
                try
                {
                    // A new Sender is built on each read from this item and the session.
                    return new Sender(this, Session);
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// Filled by ParentFolder and disposed and cleared by Dispose(bool); it also holds folders
        /// reached through a parent item.
        /// </summary>
        protected Folder ParentFolderCache { get; set; }

        public void Dispose()
        {
            // Delegates to Dispose(true), which frees the wrapper and the cached folder.
            Dispose(true);
        }

        public virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The wrapper goes first, then the cached folder.
                if (ItemWrapper != null)
                {
                    ItemWrapper.Dispose();
                }

                if (ParentFolderCache != null)
                {
                    ParentFolderCache.Dispose();
                    // Cleared so that a second Dispose does not dispose the same folder twice.
                    ParentFolderCache = null;
                }
            }
        }

        /// <summary>
        /// Actions that the base item does not offer; each throws NotSupportedException with the
        /// item's logging properties unless a subclass overrides it.
        /// </summary>
        public virtual void Display(object modal)
        {
            throw new NotSupportedException().Describe(LoggingProperties, false);
        }

        public virtual Item GetOccurrenceAt(DateTime startDate)
        {
            throw new NotSupportedException().Describe(LoggingProperties, false);
        }

        public virtual Item Forward()
        {
            throw new NotSupportedException().Describe(LoggingProperties, false);
        }

        public virtual Item Reply()
        {
            throw new NotSupportedException().Describe(LoggingProperties, false);
        }

        public virtual Item ReplyAll()
        {
            throw new NotSupportedException().Describe(LoggingProperties, false);
        }

        public virtual object Move(Folder destFldr)
        {
            throw new NotSupportedException().Describe(LoggingProperties, false);
        }

        public virtual void PrintOut()
        {
            throw new NotSupportedException().Describe(LoggingProperties, false);
        }

        public virtual void Delete()
        {
            throw new NotSupportedException().Describe(LoggingProperties, false);
        }

        /// <summary>Gets the parent <see cref="Folder"/>.</summary>
        /// <value>The parent <see cref="Folder"/>.</value>
        public virtual Folder ParentFolder
        {
            get
            {
                // The cache is reused only while its underlying MAPI folder is still alive; a
                // disposed one is rebuilt from the wrapper's Parent.
                if (ParentFolderCache != null && !ParentFolderCache.MapiFolder.IsDisposed)
                {
                    return ParentFolderCache;
                }

                try
                {
                    // A parent that is not a NetOffice COMObject also gives null here and is
                    // treated as a missing parent.
                    var parentCOMObject = ItemWrapper.Parent as NetOffice.COMObject;

                    // No way, the parent is null, this should not happen! => Throw exception!
                    if (parentCOMObject == null)
                    {
                        throw new OutlookMapiException("Parent is null.").Describe(LoggingProperties, false);
                    }

                    // The parent is a folder
                    var parentFolder = parentCOMObject as MAPIFolder;
                    if (parentFolder != null)
                    {
                        // A folder parent is wrapped with this item's session and store ID and
                        // kept for later calls.
                        ParentFolderCache = new Folder(parentFolder, Session, StoreId);
                        return ParentFolderCache;
                    }

                    // The parent is something else, let's see what it is.
                    try
                    {
                        // Extract it with the item factory. The parent item is not disposed here, as that
                        // would dispose the folder it returns; its COM object belongs to this item's
                        // and is released with it, and the folder is disposed by Dispose.
                        var item = ItemFactory.GetItemFromNetOfficeItem(parentCOMObject, Session, StoreId);
                        // Builds an item for the parent and takes its ParentFolder, which recurses
                        // upward through parent items until one of them has a folder parent.
                        ParentFolderCache = item.ParentFolder;
                        return ParentFolderCache;
                    }
                    catch (NotSupportedException nse)
                    {
                        // The factory cannot handle this kind of parent, so no wrapper takes over
                        // the COM object; it is disposed here before the error is turned into an
                        // OutlookMapiException.
                        parentCOMObject.Dispose();
                        throw new OutlookMapiException(nse).Describe(LoggingProperties, false);
                    }
                }
                catch (COMException comException)
                {
                    // Covers COM failures from both the direct folder path and the item-factory
                    // path.
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// Gets the size of the item, in bytes.
        /// </summary>
        public virtual int Size
        {
            get
            {
                try
                {
                    // The size in bytes as Outlook reports it; PushInto records it only when it is
                    // zero or greater.
                    return ItemWrapper.Size;
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        public virtual string Location
        {
            get
            {
                // Throws when DisplayLocation is null instead of returning an empty string.
                if (DisplayLocation != null)
                {
                    return DisplayLocation.ToString();
                }

                throw new OutlookMapiException("DisplayLocation is null.").Describe(LoggingProperties, false);
            }
        }

        public virtual DisplayString DisplayLocation
        {
            get
            {
                try
                {
                    // The path of the folder that holds the item, with the folder's own name
                    // appended. When there is no folder or no folder location the result is an
                    // empty DisplayString, not null.
                    return ParentFolder == null || ParentFolder.DisplayLocation == null
                        ? DisplayString.Wrap(string.Empty)
                        : ParentFolder.DisplayLocation.Combine(ParentFolder.DisplayName);
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        public virtual string DisplayName
        {
            get
            {
                try
                {
                    // Same value as Subject, but kept as its own virtual member so that subclasses
                    // can use a different display name.
                    return ItemWrapper.Subject;
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        public virtual DateTime ModificationDate
        {
            get
            {
                DateTime value;

                try
                {
                    // The NullDateTime sentinel becomes DateTime.MinValue; any other value is
                    // converted to UTC. LastModificationTime is read twice, once to compare and
                    // once to convert.
                    value = ItemWrapper.LastModificationTime != NullDateTime
                        ? ItemWrapper.LastModificationTime.ToUniversalTime()
                        : DateTime.MinValue;
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }

                return value;
            }
        }

        public virtual DateTime DisplayDate
        {
            get
            {
                DateTime value;

                try
                {
                    // Time is in GMT
                    value = ItemWrapper.LastModificationTime != NullDateTime ? ItemWrapper.LastModificationTime.ToUniversalTime() :
                            ItemWrapper.CreationTime != NullDateTime ? ItemWrapper.CreationTime.ToUniversalTime() :
                            DateTime.MinValue;
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }

                return value;
            }
        }

        public virtual DateTime CreationDate
        {
            get
            {
                DateTime value;

                try
                {
                    // Same mapping as ModificationDate, applied to CreationTime.
                    value = ItemWrapper.CreationTime != NullDateTime
                        ? ItemWrapper.CreationTime.ToUniversalTime()
                        : DateTime.MinValue;
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }

                return value;
            }
        }

        public virtual IList<string> Categories
        {
            get
            {
                try
                {
                    var categories = ItemWrapper.Categories;
                    // Empty entries are dropped, so a blank category string gives an empty list,
                    // which PushInto then skips.
                    return categories.Split(StringSplitOptions.RemoveEmptyEntries);
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        public virtual bool HasAttachments
        {
            get
            {
                try
                {
                    // The collection and each attachment are disposed by using blocks, even when
                    // the loop returns early.
                    using (var attachments = GetAttachments())
                    {
                        for (var i = 1; i <= attachments.Count; ++i)
                        {
                            using (var attachment = attachments[i])
                            {
                                // Returns true at the first attachment that is neither hidden nor
                                // part of the message body; inline body parts alone give false.
                                if (!attachment.IsHidden && !attachment.IsInMessageBody)
                                {
                                    return true;
                                }
                            }
                        }
                    }

                    return false;
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>Gets the sensitivity of the item.</summary>
        /// <value>The <see cref="Sensitivity"/> of the item.</value>
        public virtual Sensitivity Sensitivity
        {
            get
            {
                try
                {
                    switch (ItemWrapper.Sensitivity)
                    {
                        case OlSensitivity.olPersonal:
                            return Sensitivity.Personal;
                        case OlSensitivity.olPrivate:
                            return Sensitivity.Private;
                        case OlSensitivity.olConfidential:
                            return Sensitivity.Confidential;
                        case OlSensitivity.olNormal:
                            return Sensitivity.Normal;
                        default:
                            // Values outside the four known levels raise an OutlookMapiException
                            // that carries the raw value; it is not caught by the COMException
                            // handler below.
                            throw new OutlookMapiException()
                                    .Describe("Invalid sensitivity enum value.", LoggingProperties, false)
                                    .Describe("Sensitivity", ItemWrapper.Sensitivity, true);
                    }
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>Gets the importance of the item.</summary>
        /// <value>The <see cref="Importance"/> of the <see cref="MailItem"/>.</value>
        public Importance Importance
        {
            get
            {
                try
                {
                    // Unknown importance values fall back to Normal instead of throwing, unlike
                    // Sensitivity.
                    switch (ItemWrapper.Importance)
                    {
                        case OlImportance.olImportanceHigh:
                            return Importance.High;
                        case OlImportance.olImportanceNormal:
                            return Importance.Normal;
                        case OlImportance.olImportanceLow:
                            return Importance.Low;
                        default:
                            return Importance.Normal;
                    }
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>Gets the collection of PR_PRIMARY_CONTACTS_1 display names.</summary>
        /// <value>The collection of PR_PRIMARY_CONTACTS_1 display names.</value>
        public virtual IList<string> Contacts
        {
            get
            {
                NetOffice.OutlookApi.PropertyAccessor pa = null;
                try
                {
                    // Each read gets a new PropertyAccessor, and the finally block disposes it
                    // even when GetProperty fails.
                    pa = ItemWrapper.PropertyAccessor;
                    var value = pa.GetProperty(CommonSchemaId + "853A101F");

                    // A missing property gives null; a present one is a string array copied into a
                    // list.
                    return value != null ? ((string[])value).ToList() : null;
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    // Unlike most getters here, a COM failure that the handler does not rethrow
                    // gives null instead of an exception.
                    return null;
                }
                finally
                {
                    if (pa != null)
                    {
                        pa.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the display name (not the address) of the sender, exactly as it was proposed by the sending application. Return an empty string if you don't know.
        /// </summary>
        /// <value>The <see cref="SenderName"/> of the <see cref="MailItem"/>.</value>
        public virtual string SenderName
        {
            get
            {
                NetOffice.OutlookApi.PropertyAccessor pa = null;
                try
                {
                    pa = ItemWrapper.PropertyAccessor;
                    var value = pa.GetProperty(PropertiesSchemaId + "0x0C1A001F");
                    // A missing value and a COM failure the handler does not rethrow both give an
                    // empty string, as the summary requires.
                    return value != null ? (string)value : string.Empty;
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    return string.Empty;
                }
                finally
                {
                    if (pa != null)
                    {
                        pa.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the address type of the contact.
        /// </summary>
        /// <value>The <see cref="AddressType"/> of the <see cref=" Contact "/>.</value>
        public virtual string AddressType
        {
            get
            {
                NetOffice.OutlookApi.PropertyAccessor pa = null;
                try
                {
                    pa = ItemWrapper.PropertyAccessor;
                    var value = pa.GetProperty(PropertiesSchemaId + "0x0C1E001F");
                    // Same pattern as SenderName: missing value or swallowed COM failure gives an
                    // empty string.
                    return value != null ? (string)value : string.Empty;
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    return string.Empty;
                }
                finally
                {
                    if (pa != null)
                    {
                        pa.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the main address of the contact.
        /// </summary>
        /// <value>The <see cref="Address"/> of the <see cref=" Contact "/>.</value>
        public virtual string Address
        {
            get
            {
                NetOffice.OutlookApi.PropertyAccessor pa = null;
                try
                {
                    pa = ItemWrapper.PropertyAccessor;
                    var value = pa.GetProperty(PropertiesSchemaId + "0x0C1F001F");
                    // Same read-or-empty pattern as AddressType, using another property tag.
                    return value != null ? (string)value : string.Empty;
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    return string.Empty;
                }
                finally
                {
                    if (pa != null)
                    {
                        pa.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the format of the item body.
        /// </summary>
        /// <value>The <see cref="BodyFormat"/> of the <see cref="MailItem"/>.</value>
        public virtual OlBodyFormat BodyFormat
        {
            get
            {
                try
                {
                    // The base class reports rich text for every item, whatever its content.
                    return OlBodyFormat.olFormatRichText;
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>Gets the hash key of the item.</summary>
        /// <value>The hash key of the item.</value>
        public string Hash
        {
            get
            {
                try
                {
                    // Gives "1" for a header-only item and "0" otherwise.
                    var headerOnly = Convert.ToInt32(IsHeaderOnly).ToString(CultureInfo.InvariantCulture);
                    // The hash covers only the display path and the download state. For example,
                    // the same path gives different hashes before and after the full item is
                    // downloaded, while edits that keep the subject and folder leave it unchanged.
                    return StringHelpers.CreateMd5Hash(DisplayPath + headerOnly);
                }
                catch (COMException comException)
                {
                    if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>Gets the logging properties of the item.</summary>
        /// <value>The logging properties of the item.</value>
        public virtual LoggingProperties LoggingProperties
        {
            get
            {
                // Built anew on every access. Each COM read has its own try, so one failing
                // property is left out without stopping the rest; the error handlers throughout
                // the class call this getter, so COM failures must not escape from it.
                var logProperties = new LoggingProperties();

                // Add the item EntryID.
                try
                {
                    logProperties.Add("EntryID", ItemWrapper.EntryID);
                }
                catch (COMException)
                {
                }

                // Add the item Subject.
                try
                {
                    logProperties.Add("Subject", ItemWrapper.Subject);
                }
                catch (COMException)
                {
                }

                // Add the folder display path.
                MAPIFolder folder = null;
                NetOffice.OutlookApi.Store store = null;
                NetOffice.COMObject parent = null;
                try
                {
                    // Parent is fetched again here, not taken from ParentFolderCache, and is
                    // disposed in the finally block below.
                    parent = ItemWrapper.Parent as NetOffice.COMObject;
                    folder = parent as MAPIFolder;
                    // The parent may be a folder, a store or neither; only the matching block
                    // below runs.
                    store = parent as NetOffice.OutlookApi.Store;
                }
                catch (COMException)
                {
                }

                try
                {
                    // Add folder info
                    if (folder != null)
                    {
                        try
                        {
                            // Leading backslashes are stripped from the folder path before it is
                            // logged.
                            var fullFolderPath = folder.FullFolderPath.TrimStart('\\');
                            logProperties.Add("FullFolderPath", fullFolderPath);
                        }
                        catch (COMException)
                        {
                        }

                        try
                        {
                            logProperties.Add("FolderEntryID", folder.EntryID);
                        }
                        catch (COMException)
                        {
                        }

                        try
                        {
                            logProperties.Add("StoreID", folder.StoreID);
                        }
                        catch (COMException)
                        {
                        }
                    }

                    // Add Store info
                    if (store != null)
                    {
                        try
                        {
                            // Leading backslashes are stripped from the store name as well.
                            var displayName = store.DisplayName.TrimStart('\\');
                            logProperties.Add("StoreDisplayName", displayName);
                        }
                        catch (COMException)
                        {
                        }

                        try
                        {
                            logProperties.Add("StoreID", store.StoreID);
                        }
                        catch (COMException)
                        {
                        }
                    }
                }
                finally
                {
                    if (parent != null)
                    {
                        parent.Dispose();
                    }
                }

                // When nothing could be read, a placeholder entry makes sure the log still names
                // the item; Type is added after this check, so it does not count.
                if (logProperties.Count == 0)
                {
                    logProperties.Add("Item", "Unknown");
                }

                // Log the item type
                logProperties.Add("Type", GetType().Name);
                return logProperties;
            }
        }

        #region Public Methods

        public virtual void PushInto(IDocumentInfo documentInfo)
        {
            try
            {
                // Hash goes through DisplayPath and so through ParentFolder; the date is the UTC
                // modification date, or MinValue when it is unset.
                documentInfo.Hash = Hash;
                documentInfo.Date = ModificationDate;
                documentInfo.ContentType = MessageClass;
                // Set to false, so this item's sub-documents are reported as not volatile.
                documentInfo.VolatileSubDocuments = false;
            }
            catch (COMException comException)
            {
                if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                {
                    throw;
                }

                throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
            }
        }

        public string DocumentName
        {
            // The document name is the item part of the Outlook URI, derived from the ItemId
            // alone.
            get { return OutlookUri.MakeItemPart(ItemId); }
        }

        #region PushInto

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "These properties are for indexing and should not break the indexing if they fail, just notify.")]
        [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors", Justification = "These are the standard constructors")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "The complexity is a consequence of the number of properties we put in the permanent data.")]
        public virtual void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            try
            {
                // True adds the extraction properties, false adds the source properties. Values
                // and conditions are passed as delegates, so the getters run inside
                // SafeAddProperty, and a condition and its value each call their getter
                // separately.
                if (extractionElseSource)
                {
                    // A creation date that maps to MinValue (the NullDateTime case) is left out.
                    outputProperties.SafeAddProperty("creationdate", () => CreationDate, () => LoggingProperties, () => CreationDate != DateTime.MinValue);
                    outputProperties.SafeAddProperty("accountname", () => Store.DisplayName, () => LoggingProperties, () => Store != null);
                    // Sensitivity is stored as its integer value, and only when it is not Normal.
                    outputProperties.SafeAddProperty("sensitivity", () => (int)Sensitivity, () => LoggingProperties, () => Sensitivity != Sensitivity.Normal);
                    outputProperties.SafeAddProperty("contact", () => Contacts, () => LoggingProperties, () => Contacts != null && Contacts.Any());
                    outputProperties.SafeAddProperty("category", () => Categories, () => LoggingProperties, () => Categories.Any());
                    // The value is always true; the property is added only when a visible
                    // attachment exists, so its absence means no attachment.
                    outputProperties.SafeAddProperty("hasattachment", () => true, () => LoggingProperties, () => HasAttachments);
                }
                else
                {
                    outputProperties.SafeAddProperty("displayname", () => DisplayName, () => LoggingProperties);
                    outputProperties.SafeAddProperty("location", () => Location, () => LoggingProperties);
                    outputProperties.SafeAddProperty("displaylocation", () => DisplayLocation, () => LoggingProperties);
                    outputProperties.SafeAddProperty("date", () => DisplayDate, () => LoggingProperties, () => DisplayDate != DateTime.MinValue);
                    outputProperties.SafeAddProperty("messageclass", () => MessageClass, () => LoggingProperties);
                    // A negative size is not recorded.
                    outputProperties.SafeAddProperty("size", () => Size, () => LoggingProperties, () => Size >= 0);

                    try
                    {
                        // ParentFolder can throw OutlookMapiException for a missing or unsupported
                        // parent; the inner catches log it and skip only the three folder-based
                        // properties.
                        if (ParentFolder != null)
                        {
                            outputProperties.SafeAddProperty("internal_isdefaultstore", () => ParentFolder.Store.IsDefault, () => LoggingProperties, () => ParentFolder.Store != null);
                            outputProperties.SafeAddProperty("internal_emailfoldertype", () => (int)ParentFolder.Type(), () => LoggingProperties);
                            outputProperties.SafeAddProperty("isremote", () => true, () => LoggingProperties, () => ParentFolder.Store != null && ParentFolder.Store.IsRemote);
                        }
                    }
                    catch (COMException comException)
                    {
                        if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                        {
                            throw;
                        }

                        comException.Handle(Logger.Level.Info, "Failed to add some properties.", LoggingProperties);
                    }
                    catch (OutlookMapiException oe)
                    {
                        oe.Handle(Logger.Level.Info, "Failed to access ParentFolder property.", LoggingProperties);
                    }

                    outputProperties.SafeAddProperty("subject", () => Subject, () => LoggingProperties);
                    // Importance is recorded for every item type except Note and GalItem.
                    outputProperties.SafeAddProperty("importance", () => (int)Importance, () => LoggingProperties, () => !(this is Note) && !(this is GalItem));
                }
            }
            catch (COMException comException)
            {
                // A COMException that escapes one of the calls above stops the remaining
                // properties from being added; it is logged at Info level unless the handler
                // requires a rethrow.
                if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                {
                    throw;
                }

                comException.Handle(Logger.Level.Info, "Failed to add some properties.", LoggingProperties);
            }
        }

        #endregion

        #region PushSubDocInto

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "These properties are not mandatory and as such, should not break the indexing if they fail, just notify.")]
        public virtual void PushSubDocumentsInto(Priritia.Plugins.CommonPlugin.DocumentExtractorCallback extractionCallback)
        {
            // Each attachment is disposed after it is handled; an OutlookException on one
            // attachment is logged with that attachment's properties, and the loop moves on.
            using (var attachments = GetAttachments())
            {
                for (var i = 1; i <= attachments.Count; ++i)
                {
                    using (Attachment attachment = attachments[i])
                    {
                        try
                        {
                            // Handle TNEF...
                            if (!attachment.IsHidden && !attachment.IsInMessageBody && (attachment.ContentType != Attachment.SubDocContentType.Other))
                            {
                                // Only visible attachments that are not in the body and have a
                                // known content type are handed to the callback.
                                extractionCallback.PullFrom(attachment);
                            }
                        }
                        catch (OutlookException oe)
                        {
                            oe.Handle(Logger.Level.Info, "Failed to notify a sub-document.", attachment.LoggingProperties);
                        }
                    }
                }
            }
        }

        #endregion

        #region PushInto, ContentStream, GetSubDocumentContent, GetSubDocumentContentFormats and GetSubDocument

        public virtual void PushInto(Stream outputContentStream, Priritia.Common.Definitions.SearchPlatform.DocumentContentType outputType)
        {
            // The base class supports no content output type, so any requested type is rejected.
            throw new NotSupportedException().Describe("Unknown output content type.", "type", outputType, true);
        }

        public virtual Stream ContentStream()
        {
            throw new NotSupportedException().Describe(LoggingProperties, false);
        }

        public Attachment GetAttachment(AttachmentId attachmentId)
        {
            try
            {
                // The returned Attachment belongs to the caller; GetSubDocumentContentFormats
                // disposes it with a using block.
                return new Attachment(GetInternalAttachment(attachmentId), this, Session, StoreId);
            }
            catch (COMException comException)
            {
                if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                {
                    throw;
                }

                throw new OutlookMapiException(comException).Describe(LoggingProperties, false);
            }
        }

        public virtual Priritia.Common.Definitions.SearchPlatform.DocumentContentFormatList GetSubDocumentContentFormats(SubDocumentId subDocumentId)
        {
            var attachmentId = subDocumentId as AttachmentId;
            // Only AttachmentId sub-document IDs are handled; any other type raises an
            // OutlookMapiException naming that type.
            if (attachmentId == null)
            {
                throw new OutlookMapiException("Unhandled SubDocumentId type.")
                    .Describe("SubDocumentId type", subDocumentId.GetType().FullName, true);
            }

            using (var attachment = GetAttachment(attachmentId))
            {
                // The formats are read while the attachment is still alive, before using disposes
                // it.
                return attachment.ContentFormats;
            }
        }

        public virtual Priritia.Plugins.CommonPlugin.ISubDocument GetSubDocument(SubDocumentId subDocumentId, Session session)
        {
            var attachmentId = subDocumentId as AttachmentId;
            if (attachmentId != null)
            {
                // The attachment is returned undisposed, so the caller becomes responsible for
                // disposing it.
                return GetAttachment(attachmentId);
            }

            throw new OutlookMapiException("Unhandled SubDocumentId type.")
                .Describe("SubDocumentId type", subDocumentId.GetType().FullName, true);
        }

        #endregion

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Executes the function and returns its value, or returns the default value if an exception occurs.
        /// </summary>
        /// <param name="func">The function to execute.</param>
        /// <typeparam name="T">The result type of the function.</typeparam>
        /// <returns>Function value or type default value if an exception occurs.</returns>
        protected T ValueOrDefault<T>(
            Func<T> func)
        {
            // Failures give the type's default value, for example null for reference types or 0
            // for int.
            return ValueOrDefault(func, default(T));
        }

        /// <summary>
        /// Executes the function and returns its value, or returns the default value if an exception occurs.
        /// </summary>
        /// <param name="func">The function to execute.</param>
        /// <param name="defaultValue">The default value to return if an exception occurs.</param>
        /// <typeparam name="T">The result type of the function.</typeparam>
        /// <returns>Function value or default value if an exception occurs.</returns>
        protected T ValueOrDefault<T>(
            Func<T> func,
            T defaultValue)
        {
            try
            {
                // A COMException the handler wants rethrown propagates; other COM failures and any
                // OutlookMapiException give defaultValue, and all other exception types propagate
                // unchanged.
                return func();
            }
            catch (COMException comException)
            {
                if (MapiExceptionHandler.Handle(comException, null, LoggingProperties))
                {
                    throw;
                }
            }
            catch (OutlookMapiException)
            {
            }

            return defaultValue;
        }

        #endregion Protected Methods
    }
}
