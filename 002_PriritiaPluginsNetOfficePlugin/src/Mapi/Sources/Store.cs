/*
 * Wraps one Outlook message store and answers questions about it: whether it is public, offline,
 * local or the primary mailbox, and whether a configuration allows it to be indexed. Folder
 * classification uses two static caches keyed by StoreId and shared by every Store instance. One
 * maps default-folder entry ids to a folder type and an ignore flag. The other lists the entry ids
 * of the root folder's direct children. Each cache is filled on first use under its own lock, and
 * Dispose clears both. Most COM calls share one error path, in which MapiExceptionHandler.Handle
 * either lets the COMException propagate or it is replaced by an OutlookMapiException described
 * with this store's LoggingProperties.
 */
using System;
using System.Collections.Generic;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using Priritia.Plugins.CommonPlugin.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using EmailFolderType = Priritia.Common.Definitions.Fields.Fields.EmailFolderType;
using Uri = System.Uri;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Sources
{
    public class Store : ISubSource, IDisposable
    {
        /// <summary>
        /// Wrapped COM store that every property below reads through. Dispose releases it unless it
        /// is already released or being released.
        /// </summary>
        private readonly StoreWrapper m_store;

        /// <summary>
        /// Wraps the given COM store in a StoreWrapper. parentSession later supplies OutlookVersion
        /// and the Outlook namespace that AddDefaultFolder uses.
        /// </summary>
        public Store(Session parentSession, _Store store)
        {
            m_store = new StoreWrapper(store);
            Session = parentSession;
        }

        /// <summary>
        /// Each static cache has its own lock, so loading default folders and loading root children
        /// don't block each other.
        /// </summary>
        private static readonly object DefaultFolderInfoCacheLock = new object();
        private static readonly object DefaultStoreFolderInfoCacheLock = new object();

        /// <summary>
        /// Per store, maps a default folder's entry id to its type and ignore flag.
        /// LazyLoadDefaultFolders builds it once per StoreId, and a Dispose on any Store empties
        /// it.
        /// </summary>
        private static readonly IDictionary<StoreId, IDictionary<FolderId, DefaultFolderInfo>>
            DefaultFolderInfoCache = new Dictionary<StoreId, IDictionary<FolderId, DefaultFolderInfo>>();

        /// <summary>
        /// Per store, holds the entry ids of the root folder's direct children.
        /// LazyLoadStoreFolders fills it, and IsIgnoredSpecial uses it for folders that are not
        /// default folders.
        /// </summary>
        private static readonly IDictionary<StoreId, IList<FolderId>>
            DefaultStoreFolderInfoCache = new Dictionary<StoreId, IList<FolderId>>();

        /// <summary>
        /// Exposes the NetOffice Store constructor that takes a COMObject, so that the _Store
        /// handed to Store's constructor can be wrapped.
        /// </summary>
        public class StoreWrapper : global::NetOffice.OutlookApi.Store
        {
            public StoreWrapper(global::NetOffice.COMObject item)
                : base(item)
            {
            }
        }

        /// <summary>
        /// True only when the Exchange store type is the public-folder value.
        /// </summary>
        public bool IsPublic
        {
            get
            {
                try
                {
                    return (m_store.ExchangeStoreType == OlExchangeStoreType.olExchangePublicFolder);
                }
                catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
                {
                    // When the handler returns true, the original COMException propagates
                    // unchanged. Otherwise it is replaced by an OutlookMapiException carrying this
                    // store's LoggingProperties. The same split recurs in the members below.
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// Reads a boolean MAPI property through the store's PropertyAccessor, and a null value
        /// counts as false. A COM error that the handler does not rethrow yields true instead of an
        /// exception, and IsRemote and IsSupported inherit that result.
        /// </summary>
        public bool IsOfflineStore
        {
            get
            {
                PropertyAccessor propertyAccessor = null;

                try
                {
                    propertyAccessor = m_store.PropertyAccessor;
                    var property = (propertyAccessor.GetProperty(
                        "http://schemas.microsoft.com/mapi/proptag/0x6632000B"));

                    return null != property &&
                           (bool)property;
                }
                catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    return true;
                }
                finally
                {
                    // The accessor is a separate COM wrapper and is released on every path,
                    // including the normal return and the rethrow.
                    if (propertyAccessor != null)
                    {
                        propertyAccessor.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// True when FilePath parses as a file URI that is either not UNC or a loopback UNC path.
        /// Example: C:\Mail\a.pst has scheme file and is not UNC, so true. \\server\share\a.pst is
        /// UNC and not loopback, so false. \\localhost\share\a.pst is loopback, so true.
        /// </summary>
        public bool IsLocalStore
        {
            get
            {
                try
                {
                    // A failed Uri construction is treated as "not local" and does not reach the
                    // outer catch. Only COM errors from reading FilePath go there.
                    try
                    {
                        Uri uri = new Uri(m_store.FilePath);
                        if ("file".Equals(uri.Scheme))
                        {
                            if (!uri.IsUnc || uri.IsLoopback)
                            {
                                return true;
                            }
                        }
                    }
                    catch (ArgumentNullException)
                    {
                    }
                    catch (UriFormatException)
                    {
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    // Reached for non-file schemes, for remote UNC paths and for any FilePath that
                    // Uri cannot parse, including null.
                    return false;
                }
                catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public bool IsDefault
        {
            get
            {
                try
                {
                    // True only when ExchangeStoreType is the primary Exchange mailbox value.
                    return (m_store.ExchangeStoreType == OlExchangeStoreType.olPrimaryExchangeMailbox);
                }
                catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public bool IsRemote
        {
            get
            {
                try
                {
                    // Remote means the offline property is not set, or the store is public.
                    // Example: a store whose property reads false is remote. A store whose
                    // property read fails counts as offline, so it is not remote unless it is
                    // public.
                    return !IsOfflineStore || IsPublic;
                }
                catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public StoreId StoreId
        {
            get
            {
                try
                {
                    // A new StoreId is built on every read, and it is the key into both static
                    // caches, so cache lookups depend on StoreId's equality.
                    return new StoreId(m_store.StoreID);
                }
                catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public StoreUri StoreUri
        {
            // Each read goes back to COM through StoreId.
            get { return new StoreUri(StoreId); }
        }

        public string DisplayName
        {
            get
            {
                try
                {
                    return m_store.DisplayName;
                }
                catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public string DisplayLocation
        {
            get
            {
                try
                {
                    // Always returns an empty string.
                    return string.Empty;
                }
                catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public string Location
        {
            get
            {
                try
                {
                    // Always returns an empty string.
                    return string.Empty;
                }
                catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public string Title
        {
            get
            {
                try
                {
                    // Same value as DisplayName.
                    return m_store.DisplayName;
                }
                catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public bool IsExcluded
        {
            get
            {
                try
                {
                    // Always false.
                    return false;
                }
                catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    return false;
                }
            }
        }

        public LoggingProperties LoggingProperties
        {
            get
            {
                // This getter runs inside the catch blocks of the other members, so it swallows
                // its own COM errors. A COMException thrown here would replace the one being
                // handled.
                LoggingProperties properties = new LoggingProperties();

                try
                {
                    properties.Add("DisplayName", m_store.DisplayName);
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                }
                // Read separately from DisplayName, so a failure on one value still keeps the
                // other.
                try
                {
                    properties.Add("StoreID", m_store.StoreID);
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                }

                // When both reads fail the set would be empty, and the placeholder keeps the log
                // entry identifiable as a store.
                if (properties.Count == 0)
                {
                    properties.Add("Store", "Unknown");
                }

                return properties;
            }
        }

        public ISubSourceId SourceName
        {
            // The StoreId serves as this sub-source's identity.
            get { return StoreId; }
        }

        /// <summary>
        /// Set once in the constructor. AddDefaultFolder reads OutlookVersion and OutlookNamespace
        /// from it.
        /// </summary>
        public Session Session { get; private set; }

        public bool IsDisposed
        {
            get
            {
                try
                {
                    // The wrapper flag alone can say "alive" for a COM object that was already
                    // released. Reading StoreID forces a COM call, which throws in that case and
                    // lands in the catch below, which reports the store as disposed.
                    if (m_store.IsDisposed)
                        return true;

                    // Test if we have already released the store COM object (the other test is not enough for IRM messages)
                    // Use any property to test if it's still alive.
                    var id = m_store.StoreID;
                    
                    return false;
                }
                catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
                {
                    // Handle gets null here instead of LoggingProperties. An error it does not
                    // rethrow means the store is reported as disposed.
                    if (MapiExceptionHandler.Handle(e, null, null))
                    {
                        throw;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Applies three filters in order and returns false at the first one that rejects. With
        /// IndexNetworkPstStores off, any store that IsLocalStore rejects is out, such as one whose
        /// FilePath can't be parsed. With IndexOnlineExchangeStores off, a store without the
        /// offline flag is out. A public store passes only when both IndexPublicStores and
        /// IndexOnlineExchangeStores are on.
        /// </summary>
        public bool IsSupported(OutlookConfiguration configuration)
        {
            try
            {
                if (!configuration.IndexNetworkPstStores && !IsLocalStore)
                {
                    return false;
                }

                if (!configuration.IndexOnlineExchangeStores && !IsOfflineStore)
                {
                    return false;
                }

                // Example: IndexPublicStores on but IndexOnlineExchangeStores off still rejects a
                // public store.
                if (!configuration.IndexPublicStores || !configuration.IndexOnlineExchangeStores)
                {
                    if (IsPublic)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }
                throw new OutlookMapiException(e).Describe(LoggingProperties);
            }
        }

        public void ThrowIfNotSupported(OutlookConfiguration configuration)
        {
            // Raises PluginNotFoundException with the store's display name and StoreID when
            // IsSupported returns false. COM errors from IsSupported itself pass through as
            // IsSupported throws them.
            if (IsSupported(configuration))
            {
                return;
            }
            string message = string.Format("Store '{0}' is not enumerated. {1}", m_store.DisplayName, m_store.StoreID);
            throw new PluginNotFoundException(message, null);
        }

        public MAPIFolder GetRootFolder()
        {
            try
            {
                // Passes the root folder straight through. Unlike LazyLoadStoreFolders, nothing
                // here disposes it.
                return m_store.GetRootFolder();
            }
            catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }
                throw new OutlookMapiException(e).Describe(LoggingProperties);
            }
        }

        /// <summary>
        /// A default folder answers from its cached flag, which is true for every row that
        /// LazyLoadDefaultFolders forces to ignored. Any other folder is ignored when the first id
        /// in its FolderUri is not among the root's direct children. A folder with an empty id list
        /// returns false.
        /// </summary>
        public bool IsIgnoredSpecial(Folder folder)
        {
            try
            {
                LazyLoadDefaultFolders();

                if (!DefaultFolderInfoCache.ContainsKey(StoreId))
                {
                    // LazyLoadDefaultFolders adds this key before releasing its lock, so it can be
                    // absent only if a Dispose cleared the shared cache after that.
                    throw new OutlookMapiException("Default folders store cache corrupted.", null);
                }

                IDictionary<FolderId, DefaultFolderInfo> storeDefaultFolderInfo = DefaultFolderInfoCache[StoreId];
                if (!storeDefaultFolderInfo.ContainsKey(folder.EntryId))
                {
                    // The root's children are loaded only on this path. A store whose queried
                    // folders are all default folders never enumerates them.
                    LazyLoadStoreFolders();

                    if (!DefaultStoreFolderInfoCache.ContainsKey(StoreId))
                    {
                        return false;
                    }

                    IList<FolderId> folderIdsInStore = DefaultStoreFolderInfoCache[StoreId];

                    // add fake protection vs exchange root folder; the root itself has no folder id
                    return folder.FolderUri.FolderIds.Length > 0 && !folderIdsInStore.Contains(folder.FolderUri.FolderIds[0]);
                }
                // Default folders use the flag that AddDefaultFolder merged across matching rows.
                return storeDefaultFolderInfo[folder.EntryId].IsIgnoredSpecial;
            }
            catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }
                throw new OutlookMapiException(e).Describe(LoggingProperties);
            }
        }

        /// <summary>
        /// Maps a folder to its EmailFolderType through the default-folder cache. Folders missing
        /// from the cache and default folders registered only as ignored (null Type) both come back
        /// as Normal.
        /// </summary>
        public EmailFolderType TypeOf(Folder folder)
        {
            try
            {
                LazyLoadDefaultFolders();

                if (!DefaultFolderInfoCache.ContainsKey(StoreId))
                {
                    throw new OutlookMapiException("Default folders store cache corrupted.", null);
                }

                IDictionary<FolderId, DefaultFolderInfo> storeDefaultFolderInfo = DefaultFolderInfoCache[StoreId];
                if (!storeDefaultFolderInfo.ContainsKey(folder.EntryId))
                {
                    return EmailFolderType.Normal;
                }

                return storeDefaultFolderInfo[folder.EntryId].Type ?? EmailFolderType.Normal;
            }
            catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }
                throw new OutlookMapiException(e).Describe(LoggingProperties);
            }
        }
        
        /// <summary>
        /// A value type. AddDefaultFolder reads a copy, changes it and must write it back into the
        /// dictionary for the change to be kept.
        /// </summary>
        struct DefaultFolderInfo
        {
            public bool IsIgnoredSpecial;
            public EmailFolderType? Type;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // The guard keeps the COM wrapper from being released twice. Stores.Dispose
                    // reaches the default store once through its list and again through
                    // DefaultStore. Any failure while releasing is ignored, so the caches below
                    // are still cleared.
                    if (!m_store.IsDisposed && !m_store.IsCurrentlyDisposing)
                        m_store.Dispose();
                }
                catch (Exception)
                {
                    // Ignored
                }
                // The caches are static, so this empties the entries of every store, not only this
                // one. The next lookup from any store reloads its own entry.
                lock (DefaultFolderInfoCacheLock)
                {
                    DefaultFolderInfoCache.Clear();
                }
                lock (DefaultStoreFolderInfoCacheLock)
                {
                    DefaultStoreFolderInfoCache.Clear();
                }
            }
        }
        /// <summary>
        /// Fills DefaultStoreFolderInfoCache once per StoreId. The lock is held for the whole
        /// enumeration, so concurrent callers for the same store wait instead of loading twice.
        /// </summary>
        private void LazyLoadStoreFolders()
        {
            lock (DefaultStoreFolderInfoCacheLock)
            {
                if (DefaultStoreFolderInfoCache.ContainsKey(StoreId))
                {
                    return;
                }
                try
                {
                    List<FolderId> folderIds = new List<FolderId>();
                    using (var rootFolder = m_store.GetRootFolder())
                    {
                        using (_Folders folders = rootFolder.Folders)
                        {
                            // Outlook collections are 1-based, so the loop runs from 1 to Count
                            // inclusive. Count is read through COM on each pass.
                            for (int i = 1; i <= folders.Count; i++)
                            {
                                MAPIFolder folder = null;
                                try
                                {
                                    folder = folders[i];
                                    FolderId folderId = new FolderId(folder.EntryID);
                                    folderIds.Add(folderId);
                                }
                                catch (System.Runtime.InteropServices.COMException e) // comException
                                {
                                    // A child that can't be read is logged at Debug and left out
                                    // of the list. Folders whose first id is that child will then
                                    // count as ignored in IsIgnoredSpecial.
                                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                                    {
                                        throw;
                                    }
                                    // not important, continue iterate folders
                                    e.Describe("FolderPath", rootFolder.FolderPath, true).Handle(Logger.Level.Debug,
                                                                                                 string.Format(
                                                                                                     "Could not read a folder from store '{0}'.",
                                                                                                     StoreId));
                                }
                                finally
                                {
                                    if (folder != null)
                                    {
                                        folder.Dispose();
                                    }
                                }
                            }
                        }
                    }

                    // The list is added only after the whole enumeration. If the root can't be
                    // opened, the outer catch throws and nothing is cached, so the next call
                    // retries.
                    DefaultStoreFolderInfoCache.Add(StoreId, folderIds);
                }
                catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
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
        /// Builds this store's default-folder map once, under the lock. Each row gives an Outlook
        /// default folder, the lowest Session.OutlookVersion at which it is looked up, whether it
        /// is forced to ignored, and the type it reports. A failure inside AddDefaultFolder skips
        /// only that row, so a partial map is still cached.
        /// </summary>
        private void LazyLoadDefaultFolders()
        {
            lock (DefaultFolderInfoCacheLock)
            {
                if (DefaultFolderInfoCache.ContainsKey(StoreId))
                {
                    return;
                }

                Dictionary<FolderId, DefaultFolderInfo> defaultFolderInfo =
                    new Dictionary<FolderId, DefaultFolderInfo>();

                // Example with OutlookVersion 11: the rows needing 9, 10 or 11 are looked up, and
                // those needing 12 or 14 return at once.
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderCalendar, 9, false, EmailFolderType.Calendar);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderContacts, 9, false, EmailFolderType.Contacts);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderDeletedItems, 9, false,
                                 EmailFolderType.DeletedItems);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderDrafts, 9, false, EmailFolderType.Draft);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderInbox, 9, false, EmailFolderType.Inbox);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderJournal, 9, false, EmailFolderType.Journal);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderNotes, 9, false, EmailFolderType.Notes);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderOutbox, 9, false,
                                 EmailFolderType.Outbox);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderSentMail, 9, false,
                                 EmailFolderType.SentMail);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderTasks, 9, false, EmailFolderType.Tasks);
                // From here on the rows only mark folders as ignored and carry no type, so TypeOf
                // reports them as Normal.
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olPublicFoldersAllPublicFolders, 10, true, null);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderConflicts, 11, true, null);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderJunk, 11, true, null);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderLocalFailures, 11, true, null);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderServerFailures, 11, true, null);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderSyncIssues, 11, true, null);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderManagedEmail, 12, true, null);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderRssFeeds, 12, true, null);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderToDo, 12, true, null);
                AddDefaultFolder(defaultFolderInfo, OlDefaultFolders.olFolderSuggestedContacts, 14, true, null);

                // Cached even when empty, so a store with no resolvable default folders is not
                // queried again until a Dispose clears the cache.
                DefaultFolderInfoCache.Add(StoreId, defaultFolderInfo);
            }
        }

        /// <summary>
        /// Resolves one default folder and merges its flag and type into defaultFolderInfo under
        /// the folder's entry id. When two rows resolve to the same id, the ignore flags are OR-ed
        /// and a later non-null type replaces an earlier one.
        /// </summary>
        private void AddDefaultFolder(IDictionary<FolderId, DefaultFolderInfo> defaultFolderInfo,
                                      OlDefaultFolders defaultFolderType,
                                      int minOutlookSupportedVersion, bool forceIgnoredSpecial,
                                      EmailFolderType? forcedType = null)
        {
            MAPIFolder defaultFolder = null;
            try
            {
                int outlookVersion = Session.OutlookVersion;
                if (minOutlookSupportedVersion > outlookVersion)
                {
                    return;
                }

                // From OutlookVersion 14 the folder is requested from this store. Below that it
                // comes from the session's Outlook namespace instead of from this store.
                if (outlookVersion >= 14)
                {
                    // Use store method to handle remote stores (2010 only)
                    try
                    {
                        defaultFolder = m_store.GetDefaultFolder(defaultFolderType);
                    }
                    catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
                    {
                        // A COM error that the handler doesn't rethrow leaves defaultFolder null,
                        // and the null check below skips the row.
                        if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                        {
                            throw;
                        }
                        // Possibly because Exchange folder does not have associated Outlook folder with known folder.
                        defaultFolder = null;
                    }
                }
                else
                {
                    defaultFolder = Session.OutlookNamespace.GetDefaultFolder(defaultFolderType);
                }

                if (null == defaultFolder)
                {
                    return;
                }

                FolderId defaultFolderId = new FolderId(defaultFolder.EntryID);

                // Starts from any info already stored for this id, so earlier rows for the same
                // folder are not lost.
                DefaultFolderInfo folderInfo = defaultFolderInfo.ContainsKey(defaultFolderId)
                                                   ? defaultFolderInfo[defaultFolderId]
                                                   : new DefaultFolderInfo();

                folderInfo.IsIgnoredSpecial = folderInfo.IsIgnoredSpecial || forceIgnoredSpecial;
                if (forcedType != null)
                {
                    folderInfo.Type = forcedType;
                }

                // Writes the struct copy back; without this line the merge has no effect.
                defaultFolderInfo[defaultFolderId] = folderInfo;
            }
            catch (System.Runtime.InteropServices.COMException e) // comException userfriendly
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }
                // Other COM errors are logged at Debug and the row is skipped, so one unavailable
                // folder doesn't stop the remaining rows.
                e.Handle(Logger.Level.Debug,
                         string.Format("Could not add default folder type '{0}'.",
                                       defaultFolderType));
            }
            finally
            {
                // The folder's COM wrapper is released whether the row was added, skipped or
                // failed.
                if (defaultFolder != null)
                {
                    defaultFolder.Dispose();
                }
            }
        }
    }
}
