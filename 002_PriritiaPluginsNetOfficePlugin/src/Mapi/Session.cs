/*
 * Keeps one Outlook MAPI logon, made through NetOffice on a background task, and hands it to
 * callers as reference-counted copies of a single static session. GetSession decides under
 * SessionCreationLock whether to reuse, check or replace that session; StartSession starts the
 * logon task and Clone waits for it before sharing the application and namespace objects. Every
 * copy shares a lock, a one-element reference counter and a one-element last-release time, so each
 * Dispose lowers one shared count, and the last release frees the COM objects. A 30-second timer
 * releases the static session once no copy is left and none was released recently, and a busy
 * server during logon sets a retry date that makes access throw OutlookOfflineException. Folder,
 * store and item lookups, the static store collection and the single change notifier all work
 * through the logged-on namespace.
 */
namespace Priritia.Plugins.NetOfficePlugin.Mapi
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Priritia.Common.Library.Exception;
    using Priritia.Common.Logging;
    using NetOffice.OutlookApi;
    using Colib = Priritia.Common.Library;
    using Common = Priritia.Plugins.CommonPlugin;
    using Types = Priritia.Plugins.NetOfficePlugin.Types;

    #region Public class

    /// <summary>
    /// Session class, represents a MAPI session.
    /// </summary>
    public class Session : IDisposable
    {
        #region enum

        /// <summary>Options for session creation.</summary>
        public enum CreationOption
        {
            /// <summary>Do not create</summary>
            DoNotCreate = 0,
            /// <summary>Get existing or create</summary>
            GetExistingOrCreate = 1,
            /// <summary>Get available existing or create</summary>
            GetAvailableExistingOrCreate = 2,
            /// <summary>Create always</summary>
            CreateAlways = 3,
        }

        #endregion

        /// <summary>
        /// Only GetSession and Clone build instances, and they fill in the shared lock, counter and
        /// task that the other members expect.
        /// </summary>
        private Session()
        {
        }

        #region Properties

        /// <summary>
        /// Gets the Outlook version being used.
        /// </summary>
        /// <returns>The first two digits of the Outlook version: 12 for Outlook 2007, 11 for Outlook 2003, etc.</returns>
        /// <exception cref="Types.Exceptions.OutlookMapiException">General Outlook MAPI error.</exception>
        public int OutlookVersion
        {
            // The parsed value is cached in m_versionNumber, so only the first successful read
            // calls into Outlook.
            get
            {
                // Zero means "not read yet" and also what TryParse leaves on failure, so an
                // unparsable version is fetched again on the next call.
                if (m_versionNumber > 0)
                {
                    return m_versionNumber;
                }

                String version = null;
                try
                {
                    version = OutlookApp.Version;
                    // Only the first two characters are parsed, so a version string of "16.0.5000"
                    // gives 16 and "9.0" would give 0 because "9." does not parse.
                    int.TryParse(version.Substring( 0, 2 ), out m_versionNumber);
                    return m_versionNumber;
                }
                catch (COMException e)
                {
                    // When MapiExceptionHandler.Handle returns true the original COM exception is
                    // rethrown unchanged; otherwise it is wrapped as an OutlookMapiException.
                    if (MapiExceptionHandler.Handle(e))
                    {
                        throw;
                    }
                    throw new Types.Exceptions.OutlookMapiException
                        ("Unable to retrieve Outlook Application version.", e);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    // Substring throws here when Outlook reports a version shorter than two
                    // characters, and the raw string is attached to the exception for logging.
                    throw new Types.Exceptions.OutlookMapiException
                        ("Invalid Outlook Application version.", e).Describe( "version", version, true );
                }
            }
        }

        internal NetOffice.OutlookApi.NameSpace OutlookNamespace
        {
            // Blocks until the logon task has finished and throws if the session is retrying,
            // disposed or failed to log on.
            get
            {
                WaitTillInitiation();
                return m_outlookNamespace;
            }
        }

        internal Mapi.Sources.Stores Stores
        {
            // The store collection is static and shared by every session, so it is checked and
            // rebuilt only under the static StoresCreationLock.
            get
            {
                WaitTillInitiation();
                lock (StoresCreationLock)
                {
                    bool available;

                    try
                    {
                        // Asking whether the collection is still available can itself fail when
                        // Outlook is offline or MAPI errors, and both cases count as unavailable.
                        available = m_stores != null && m_stores.Available;
                    }
                    catch (Types.Exceptions.OutlookOfflineException)
                    {
                        available = false;
                    }
                    catch (Types.Exceptions.OutlookMapiException)
                    {
                        available = false;
                    }

                    // A stale collection is disposed before being replaced so its COM objects are
                    // released and not left referenced.
                    if (m_stores != null && !available)
                    {
                        m_stores.Dispose();
                        m_stores = null;
                    }

                    // A new collection is bound to this session and its namespace, which matters
                    // later when DisposeMembers decides whether this session owns it.
                    return m_stores ?? (m_stores = new Sources.Stores( this, OutlookNamespace ));
                }
            }
        }

        /// <summary>Outlook application object</summary>
        protected internal NetOffice.OutlookApi.Application OutlookApp
        {
            get
            {
                // Same waiting rules as OutlookNamespace: the field is only filled once the logon
                // task has run.
                WaitTillInitiation();
                return m_outlookApp;
            }
        }

        /// <summary>
        /// True only after a retry date was set and has passed; with m_retryDate at
        /// DateTime.MaxValue it is never true.
        /// </summary>
        private bool RetryCreation
        {
            // ReSharper disable once MergeConditionalExpression
            get { return DateTime.Now > m_retryDate; }
        }

        /// <summary>
        /// True from the moment a busy server set a retry date, whether or not that date has passed
        /// yet.
        /// </summary>
        private bool Retrying
        {
            get { return m_retryDate < DateTime.MaxValue; }
        }

        /// <summary>
        /// Set only while DisposeMembers runs, so GetSession and the late-disposal timer do not
        /// touch a session in the middle of being released.
        /// </summary>
        private bool IsDisposing { get; set; }

        private bool IsDisposed { get; set; }

        #endregion

        #region Static methods

        /// <summary>
        /// Activate Outlook folder and item change monitoring.
        /// </summary>
        public static void EnableSourceMonitoring(Managed.Notifiers.IStoreNotifiersCallback callback, OutlookConfiguration configuration)
        {
            // The static lock makes the availability check, the single-notifier check and the
            // creation one step, so two callers cannot both start a notifier.
            lock (MonitoringSourceLock)
            {
                if (!OutlookPlugin.IsAvailable())
                {
                    Log.Error("NetOffice MAPI is not available.");
                    return;
                }

                // Only one notifier is kept; a second call is logged and ignored without replacing
                // the callback or configuration already in use.
                if (m_sourceNotifier != null)
                {
                    Log.Error("NetOfficePlugin do not support multiple source monitoring.");
                    return;
                }

                // The notifier is built and wired on the plugin's messaging thread, opening the
                // message store before registering events, since events are attached to the opened
                // store.
                Common.Plugin.Services.MessagingThread.Invoke(
                    new Action( 
                                delegate
                                {
                                    m_sourceNotifier = new Managed.Notifiers.Notifiers(callback, configuration, "");

                                    m_sourceNotifier.OpenMessageStore();
                                    m_sourceNotifier.RegisterEvents();
                                }
                              )
                );
            }
        }

        /// <summary>
        /// Deactivate Outlook folder and item change monitoring.
        /// </summary>
        public static void DisableSourceMonitoring()
        {
            // Disposes the single notifier and clears it so EnableSourceMonitoring can start a new
            // one; a call with nothing active does nothing.
            lock (MonitoringSourceLock)
            {
                if (m_sourceNotifier == null)
                {
                    return;
                }

                m_sourceNotifier.Dispose();
                m_sourceNotifier = null;
            }
        }

        #endregion

        #region Static factories

        /// <summary>Returns the MAPI session</summary>
        /// <param name="creationOption">Session creation options.</param>
        /// <param name="configuration">The configuration on which to base the session creation.</param>
        /// <returns>A Session object.</returns>
        public static Session GetSession(CreationOption creationOption, OutlookConfiguration configuration)
        {
            // Fails fast with E_FAIL before taking any lock when the plugin reports MAPI as
            // unavailable.
            if (!OutlookPlugin.IsAvailable())
            {
                throw new COMException( "NetOffice MAPI is not available.", Types.Constants.E_FAIL );
            }

            // Lock order is SessionCreationLock first, then the session's own lock, the same order
            // the late-disposal timer uses.
            lock (SessionCreationLock)
            {
                Session currentSession = m_currentSession;
                // The RAII helper holds the current session's shared lock for the whole decision
                // so no copy can be disposed or cloned meanwhile; it is released when the using
                // block ends, even if a new session was created in between.
                using (new Colib.RMS.RAII<object>(
                    () =>
                    {
                        if (currentSession != null)
                        {
                            Monitor.Enter( currentSession.m_currentSessionLock );
                            return currentSession.m_currentSessionLock;
                        }
                        return null;
                    },
                    sessionLock =>
                    {
                        if (sessionLock != null)
                        {
                            Monitor.Exit( sessionLock );
                        }
                    }))
                {
                    // A session must be rebuilt when the caller asks for it, when none exists,
                    // when it is disposed or being disposed, or when its retry date has passed.
                    bool needNewCreation = creationOption == CreationOption.CreateAlways ||
                                           m_currentSession == null || m_currentSession.IsDisposed ||
                                           m_currentSession.IsDisposing || m_currentSession.RetryCreation;
                    // While a retry date is pending but not yet due, the availability check is
                    // skipped, and the Clone below throws OutlookOfflineException instead.
                    bool retrying = m_currentSession != null && m_currentSession.Retrying;
                    // Only GetAvailableExistingOrCreate pays for a round trip to Outlook to
                    // confirm that a reusable session still answers.
                    if (!needNewCreation && !retrying && creationOption == CreationOption.GetAvailableExistingOrCreate)
                    {
                        try
                        {
                            bool sessionAvailable = m_currentSession != null && m_currentSession.CheckIsAvailable();
                            if (!sessionAvailable)
                            {
                                needNewCreation = true;
                            }
                        }
                        catch (Types.Exceptions.OutlookOfflineException e)
                        {
                            e.Handle(Logger.Level.Debug, "Restarting NetOffice MAPI session.");
                            needNewCreation = true;
                        }
                    }

                    // With DoNotCreate nothing is ever built, and the existing session, even a
                    // disposed one, is returned as a copy or null is returned.
                    if (needNewCreation && creationOption != CreationOption.DoNotCreate)
                    {
                        // Dispose here only lowers the shared count; the old COM objects are
                        // released only once copies still held by callers are disposed too.
                        if (m_currentSession != null && !m_currentSession.IsDisposed && !m_currentSession.IsDisposing)
                        {
                            m_currentSession.Dispose();
                        }

                        // The static instance itself holds one reference, so the count starts at 1
                        // and each copy handed out raises it.
                        m_currentSession = new Session();
                        m_currentSession.m_currentSessionLock = new object();
                        m_currentSession.m_refCount = new int[1];
                        m_currentSession.m_refCount[0] = 1;
                        m_currentSession.m_lastRefDecreaseTime = new DateTime[1];
                        // MinValue lets the late-disposal timer release the session on its first
                        // tick if no copy is ever taken.
                        m_currentSession.m_lastRefDecreaseTime[0] = DateTime.MinValue;
                        // The configuration is adapted first so a null argument reuses the last
                        // one passed in.
                        m_currentSession.StartSession( Adapt( configuration ) );

                        // Starts the 30-second release timer only if it is not already running.
                        SetupCurrentSessionLateDisposing();
                    }

                    // Callers always get a copy, never the static instance; Clone waits for the
                    // logon, so this call blocks until it ends and throws its failure or retry
                    // state.
                    return m_currentSession == null ? null : m_currentSession.Clone();
                }
            }
        }

        /// <summary>
        /// Shared by the static session and all its copies; it guards the reference count and the
        /// last release time.
        /// </summary>
        private object m_currentSessionLock;
        private CancellationTokenSource m_cancellationToken;
        /// <summary>
        /// DateTime.MaxValue means no retry is pending; the logon task sets it 30 seconds ahead
        /// when the server is busy.
        /// </summary>
        private DateTime m_retryDate = DateTime.MaxValue;
        private Task m_initializationTask;
        private NetOffice.OutlookApi.Application m_outlookApp;
        private NetOffice.OutlookApi.NameSpace m_outlookNamespace;
        /// <summary>
        /// A one-element array so every copy increments and decrements the same counter; a plain
        /// int would be copied per instance.
        /// </summary>
        private int[] m_refCount;
        /// <summary>
        /// Boxed in an array for the same reason as m_refCount, so the timer sees the time of the
        /// latest release made through any copy.
        /// </summary>
        private DateTime[] m_lastRefDecreaseTime;
        private static readonly Logger Log = LoggingFactory.GetLogger();
        private static readonly object SessionCreationLock = new object();
        private static readonly object StoresCreationLock = new object();
        private static readonly object MonitoringSourceLock = new object();
        private static Managed.Notifiers.Notifiers m_sourceNotifier;
        /// <summary>
        /// Static, so sessions that replace one another share it; the Stores property rebuilds it
        /// when it goes stale.
        /// </summary>
        private static Sources.Stores m_stores;
        private static Session m_currentSession;
        private static System.Threading.Timer m_currentSessionLateDisposerTimer;
        /// <summary>
        /// The last non-null configuration seen by Adapt, reused when GetSession is called with
        /// null.
        /// </summary>
        private static OutlookConfiguration m_outlookConfiguration;
        private int m_versionNumber;

        /// <summary>
        /// Check if it is still available.
        /// </summary>
        public bool CheckIsAvailable()
        {
            // Throws rather than returning false when the plugin itself is unavailable, and
            // WaitTillInitiation can also throw for a pending retry or failed logon.
            if (!OutlookPlugin.IsAvailable())
            {
                throw new COMException("NetOffice MAPI is not available.", Types.Constants.E_FAIL);
            }

            WaitTillInitiation();
            try
            {
                // A namespace already released on the .NET side is reported as unavailable without
                // calling Outlook.
                if (OutlookNamespace.IsCurrentlyDisposing || OutlookNamespace.IsDisposed)
                {
                    return false;
                }

                // Reading Session forces a real call into Outlook; success means the logon
                // answers, and the returned wrapper is disposed at once.
                using (NetOffice.OutlookApi._NameSpace session = OutlookNamespace.Session)
                {
                    return true;
                }
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e))
                {
                    throw;
                }
                // COM errors that the handler does not want rethrown are logged at Info level and
                // mean "not available".
                e.Handle(Logger.Level.Info, "NetOffice MAPI session not available.");
                return false;
            }
            catch (TargetInvocationException e)
            {
                // NetOffice can report a failed call through reflection as
                // TargetInvocationException, which is treated the same as a COM error.
                e.Handle(Logger.Level.Info, "NetOffice MAPI session not available." );
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Gets all available stores.
        /// </summary>
        /// <returns>A stores collection.</returns>
        /// <exception cref="Types.Exceptions.OutlookMapiException">General Outlook MAPI error exception.</exception>
        /// <exception cref="Types.Exceptions.OutlookOfflineException">Outlook application offline exception.</exception>
        public Mapi.Sources.Stores GetAllStores()
        {
            // Goes through the Stores property, so a stale shared collection is rebuilt before
            // being returned.
            return Stores;
        }

        /// <summary>
        /// Gets the emails store.
        /// </summary>
        /// <returns>The emails store found or null if missing.</returns>
        /// <exception cref="Types.Exceptions.OutlookMapiException">General Outlook MAPI error exception.</exception>
        /// <exception cref="Types.Exceptions.OutlookOfflineException">Outlook application is offline exception.</exception>
        public Mapi.Sources.Store GetDefaultStore()
        {
            // Uses the shared store collection, which may be rebuilt first if it is no longer
            // available.
            return Stores.DefaultStore;
        }

        /// <summary>
        /// Opens a dialog where the user can select a folder.
        /// </summary>
        /// <returns>The selected folder or null if the user cancels the action.</returns>
        /// <exception cref="Types.Exceptions.OutlookMapiException">General Outlook MAPI error exception.</exception>
        public Mapi.Sources.Folder PickFolder()
        {
            // Shows Outlook's folder picker; null means the user cancelled.
            MAPIFolder folder = OutlookNamespace.PickFolder();
            if (folder == null)
            {
                return null;
            }

            // The store ID is read from the picked folder so the wrapper knows which store it
            // belongs to.
            return new Sources.Folder( folder, this, new Types.Uri.StoreId( folder.StoreID ) );
        }

        /// <summary>
        /// Gets a folder in a different store at the exact same position as a folder in another store.
        /// </summary>
        /// <param name="storeUri">Uri of the folder to copy the position of.</param>
        /// <returns>The Folder object, or null if not found.</returns>
        /// <exception cref="Types.Exceptions.OutlookMapiException">General Outlook MAPI error exception.</exception>
        public Mapi.Sources.Folder GetFolderAtExactSameLocation(Types.Uri.StoreUri storeUri)
        {
            try
            {
                // Check for folder uri
                Types.Uri.FolderUri folderUri = storeUri as Types.Uri.FolderUri;
                // Only a folder URI has a hierarchy to compare, so a plain store URI gives null.
                if (folderUri == null)
                {
                    return null;
                }

                // Get the store's root folder
                Mapi.Sources.Folder folderInDefaultStore = GetFolder(storeUri);
                // GetFolder returns null when the folder ID cannot be resolved and the handler
                // does not rethrow.
                if (folderInDefaultStore == null)
                {
                    return null;
                }

                // Check if hierarchies are the same
                Types.Uri.FolderUri defaultStoreFolderUri = folderInDefaultStore.FolderUri;
                // The resolved folder must be in the same store the URI names, otherwise it is not
                // the same location.
                if (defaultStoreFolderUri.StoreId != storeUri.StoreId)
                {
                    return null;
                }

                // The IDs are compared from the deepest level upward, over the shorter of the two
                // hierarchies.
                int hierarchyDepth = folderUri.FolderIds.Length;
                int defaultStoreHierarchyDepth = defaultStoreFolderUri.FolderIds.Length;
                int smallestHierarchyDepth = Math.Min( hierarchyDepth, defaultStoreHierarchyDepth );

                // For example, URI IDs A,B,C against resolved IDs X,B,C compare C with C, then B
                // with B, then A with X, and return null on that last mismatch.
                for (int i = 1; i <= smallestHierarchyDepth; i++)
                {
                    if (defaultStoreFolderUri.FolderIds[defaultStoreHierarchyDepth - i] !=
                        folderUri.FolderIds[hierarchyDepth - i])
                    {
                        return null;
                    }
                }

                // Every compared level matched, so the resolved folder is taken as the one at that
                // position.
                return folderInDefaultStore;
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e))
                {
                    throw;
                }
                // Folder does not exist or is not accessible
                throw new Types.Exceptions.OutlookMapiException("Folder not found for URI.", e).Describe(
                    storeUri.LoggingProperties, requireLog: false );
            }
        }

        /// <summary>
        /// Gets a folder based on a URI. 
        /// </summary>
        /// <param name="storeUri">The URI of the folder to get.</param>
        /// <returns>The Folder object, or default store root if store uri was passed, or null if not found.</returns>
        /// <exception cref="Types.Exceptions.OutlookMapiException">General Outlook MAPI error exception.</exception>
        public Mapi.Sources.Folder GetFolder(Types.Uri.StoreUri storeUri)
        {
            try
            {
                Types.Uri.FolderUri folderUri = storeUri as Types.Uri.FolderUri;
                // A folder URI with at least one folder ID is resolved directly; anything else
                // falls through to the store's root folder.
                if (folderUri != null && !Colib.System.Strings.StringType.IsNullOrEmpty(folderUri) && folderUri.FolderIds.Length > 0)
                {
                    try
                    {
                        // Only the URI's FolderId and StoreId are passed to Outlook; the rest of
                        // the hierarchy is not checked here.
                        return GetFolderFromId( folderUri.FolderId, folderUri.StoreId );
                    }
                    catch (COMException ex)
                    {
                        if (MapiExceptionHandler.Handle(ex))
                        {
                            throw;
                        }
                        // A folder that cannot be resolved is reported as null rather than as an
                        // exception, unless the handler asks for a rethrow.
                        return null;
                    }
                }

                // An empty store ID resolves to the default store through GetStoreFromId.
                Mapi.Sources.Store store = GetStoreFromId( storeUri.StoreId );
                if (store == null)
                {
                    // Unlike a missing folder, a missing store is an error and is thrown.
                    throw new Types.Exceptions.OutlookMapiException().Describe( 
                        "Store could not be null.", 
                        "StoreUri", storeUri
                        );
                }
                return new Mapi.Sources.Folder( store.GetRootFolder(), this, store.StoreId );
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e))
                {
                    throw;
                }
                // Folder does not exist or is not accessible
                throw new Types.Exceptions.OutlookMapiException("Folder not found for URI.", e).Describe( storeUri.LoggingProperties, requireLog: false );
            }
        }

        /// <summary>
        /// Gets a folder based on a URI or the nearest available parent. 
        /// </summary>
        /// <param name="storeUri">The URI of the folder to get.</param>
        /// <returns>The Folder object, or the nearest parent found, or null if not found.</returns>
        /// <exception cref="Types.Exceptions.OutlookMapiException">General Outlook MAPI error exception.</exception>
        public Mapi.Sources.Folder GetNearestParentFolder(Types.Uri.StoreUri storeUri)
        {
            try
            {
                // A null URI gives null, checked before the try body needs the URI for logging.
                if (storeUri == null)
                {
                    return null;
                }

                Mapi.Sources.Folder result = null;

                Types.Uri.FolderUri folderUri = storeUri as Types.Uri.FolderUri;
                if (folderUri != null && !Colib.System.Strings.StringType.IsNullOrEmpty( folderUri ) && folderUri.FolderIds.Length > 0)
                {
                    // Each step moves to the URI's parent until a folder at the exact location is
                    // found or the URI has no folder IDs left.
                    for (Types.Uri.FolderUri currentFolderUri = folderUri;
                         result == null && currentFolderUri.FolderIds.Length > 0;
                         currentFolderUri = currentFolderUri.Parent())
                    {
                        result = GetFolderAtExactSameLocation( currentFolderUri );
                        // A Parent() that gives back a URI equal to the current one would repeat
                        // the same lookup forever, so the loop ends with whatever was found.
                        if (currentFolderUri == currentFolderUri.Parent())
                        {
                            return result;
                        }
                    }

                    return result;
                }

                // Store URIs and folder URIs without IDs resolve to the root folder of the named
                // store, or of the default store when the ID is empty.
                Mapi.Sources.Store store = GetStoreFromId( storeUri.StoreId );
                if (store == null)
                {
                    throw new Types.Exceptions.OutlookMapiException().Describe(
                        "Store could not be null.",
                        "StoreUri", storeUri
                        );
                }
                result = new Mapi.Sources.Folder( store.GetRootFolder(), this, store.StoreId );
                return result;
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e))
                {
                    throw;
                }
                // Folder does not exist or is not accessible
                throw new Types.Exceptions.OutlookMapiException( "Folder not found for URI.", e ).Describe( storeUri.LoggingProperties, requireLog: false );
            }
        }

        /// <summary>
        /// Gets the store with the specified ID.
        /// </summary>
        /// <param name="storeId">Id of store to get.</param>
        /// <returns>A store object matching the specified ID. Null if no store matches the ID.</returns>
        /// <exception cref="Types.Exceptions.OutlookMapiException">General Outlook MAPI error exception.</exception>
        /// <exception cref="Types.Exceptions.OutlookOfflineException">Outlook application offline exception.</exception>
        public Mapi.Sources.Store GetStoreFromId(Types.Uri.StoreId storeId)
        {
            // A null ID gives null, while an ID whose text is empty means the default store.
            if (storeId == null)
            {
                return null;
            }
            // Lookup goes through the Stores property and matches with the StoreId equality
            // operator, giving null when no store matches.
            return string.IsNullOrEmpty( storeId.ToString() ) 
                ? Stores.DefaultStore 
                : Stores.FirstOrDefault( store => store.StoreId == storeId );
        }

        /// <summary>
        /// Gets a folder based on a folder id.
        /// </summary>
        /// <param name="folderId">The FolderId of the folder to get.</param>
        /// <param name="storeId">Id of the Store containing the folder.</param>
        /// <returns>The Folder object, or null if not found.</returns>
        /// <exception cref="Types.Exceptions.OutlookMapiException">General Outlook MAPI error exception.</exception>
        public Mapi.Sources.Folder GetFolderFromId(Types.Uri.FolderId folderId, Types.Uri.StoreId storeId)
        {
            // The namespace result is wrapped even when Outlook returns null, so callers get a
            // Folder object in that case.
            WaitTillInitiation();
            return new Mapi.Sources.Folder( 
                OutlookNamespace.GetFolderFromID( folderId.ToString(), storeId.ToString() ), 
                this, storeId
                );
        }

        /// <summary>
        /// Gets the item based on a URI. 
        /// </summary>
        /// <param name="itemUri">The URI of the Item to get.</param>
        /// <returns>The corresponding item, or null if not found.</returns>
        /// <exception cref="Types.Exceptions.OutlookMapiException">General Outlook MAPI error exception.</exception>
        /// <exception cref="Types.Exceptions.OutlookOfflineException">Outlook application offline exception.</exception>
        public Mapi.Items.Item GetItem(Types.Uri.ItemUri itemUri)
        {
            return Mapi.Items.ItemFactory.GetItem(itemUri, this);
        }

        /// <summary>
        /// Gets the item based on a path on disk. 
        /// </summary>
        /// <param name="filePath">Path of file to get the response of.</param>
        /// <returns>The corresponding item.</returns>
        /// <exception cref="Types.Exceptions.OutlookMapiException">General Outlook MAPI error exception.</exception>
        /// <exception cref="Types.Exceptions.OutlookOfflineException">Outlook application offline exception.</exception>
        public Mapi.Items.Item GetItem(string filePath)
        {
            return Mapi.Items.ItemFactory.GetItem(filePath, this);
        }

        /// <summary>
        /// Gets a gal item based on an URI.
        /// </summary>
        /// <param name="itemUri">The URI of the item to retrieve.</param>
        /// <returns>The item.</returns>
        /// <exception cref="Types.Exceptions.OutlookMapiException">General Outlook MAPI error exception.</exception>
        public Mapi.Items.GalItems.GalItem GetGalItem(Types.Uri.GalItemUri itemUri)
        {
            return Mapi.Items.GalItems.GalItemFactory.GetItem(itemUri, this);
        }

        /// <summary>
        /// Opens the shared item from the specified file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The opened shared item.</returns>
        internal object OpenSharedItem(string filePath)
        {
            // The item is copied to a new temporary file with the same extension, and Outlook
            // opens the copy, not the caller's file.
            FileInfo tempItemFile = Colib.FileSystem.FileSystemHelpers.CreateTempFile(Path.GetTempPath(), null,
                                                                                      Path.GetExtension( 
                                                                                          filePath 
                                                                                          ));
            // The source is opened read-only, so it can be read even when another reader holds it.
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (FileStream os = tempItemFile.OpenWrite())
                {
                    fs.CopyTo(os);
                }
            }

            // Outlook opens the shared item through the namespace, which waits for the logon to
            // finish first.
            return OutlookNamespace.OpenSharedItem(tempItemFile.FullName);
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed because this class has no finalizer work; with disposing
            // false nothing is done.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The shared lock makes the decrement and the time update one step, seen the same
                // way by all copies and by the timer.
                lock (m_currentSessionLock)
                {
                    // Recording the release time lets the timer wait 30 seconds after the latest
                    // release before freeing the static session.
                    m_lastRefDecreaseTime[0] = DateTime.Now;
                    // For example, the static session and two copies give a count of 3; releasing
                    // both copies leaves 1, and the timer's dispose of the static session brings
                    // it to 0 and releases the COM objects.
                    if (--m_refCount[0] <= 0)
                    {
                        // Only the instance that drops the count to zero releases the shared COM
                        // objects, through its own copies of the references.
                        DisposeMembers();
                    }
                }
            }
        }

        #endregion

        #region Static stuff

        private static void SetupCurrentSessionLateDisposing()
        {
            // Called only under SessionCreationLock, so at most one timer exists, and a new one is
            // created after a previous one disposed itself.
            if (m_currentSessionLateDisposerTimer == null)
            {
                m_currentSessionLateDisposerTimer = new Timer(
                    o =>
                    {
                        // Takes the same locks in the same order as GetSession so a tick cannot
                        // free a session that is being handed out.
                        lock (SessionCreationLock)
                        {
                            if (m_currentSession == null || m_currentSession.IsDisposed ||
                                m_currentSession.IsDisposing)
                            {
                                return;
                            }

                            lock (m_currentSession.m_currentSessionLock)
                            {
                                // The session is kept while any copy is outstanding or within 30
                                // seconds of the last release; a release 20 seconds before a tick
                                // is skipped, and the next tick, 50 seconds after, proceeds.
                                if (m_currentSession.m_refCount[0] > 1 ||
                                    DateTime.Now < m_currentSession.m_lastRefDecreaseTime[0].AddSeconds( 30 ))
                                {
                                    return;
                                }

                                // Drops the static session's own reference, which at this point
                                // brings the shared count to zero and releases the COM objects.
                                m_currentSession.Dispose();
                                m_currentSession = null;
                                // The timer stops itself, and the next session created by
                                // GetSession starts a fresh one.
                                m_currentSessionLateDisposerTimer.Dispose();
                                m_currentSessionLateDisposerTimer = null;
                            }
                        }
                    },
                    null, TimeSpan.FromSeconds( 30 ), TimeSpan.FromSeconds( 30 )
                    );
            }
        }

        /// <summary>
        /// A non-null configuration is remembered for later calls, and a null one takes the
        /// remembered one or, failing that, defaults with a warning.
        /// </summary>
        private static OutlookConfiguration Adapt(OutlookConfiguration configuration)
        {
            if (configuration == null)
            {
                if (m_outlookConfiguration != null)
                {
                    configuration = m_outlookConfiguration;
                }
                else
                {
                    Log.Warn("NetOffice MAPI session starting without prior configuration, using defaults.");
                    configuration = new OutlookConfiguration();
                }
            }
            else
            {
                m_outlookConfiguration = configuration;
            }

            return configuration;
        }

        #endregion

        #region Private

        private void DisposeMembers()
        {
            // Marks the session so GetSession and the timer leave it alone while its members are
            // being released.
            IsDisposing = true;

            if (m_initializationTask != null)
            {
                if (m_cancellationToken != null)
                {
                    try
                    {
                        // Cancellation is only checked between the logon steps, so the wait blocks
                        // until the current COM call returns; errors from a failed logon are
                        // swallowed here.
                        m_cancellationToken.Cancel();
                        m_initializationTask.Wait();
                        m_cancellationToken.Dispose();
                        m_cancellationToken = null;
                    }
                    catch (Exception) { }
                }

                try
                {
                    // Task.Dispose throws for a task that has not completed, which is why it is
                    // wrapped.
                    m_initializationTask.Dispose();
                    m_initializationTask = null;
                }
                catch (Exception) { }
            }

            // m_stores is static and shared by all sessions, so it is released only when it was
            // built on this session's namespace, not on that of a session that replaced this one.
            if (m_stores != null && m_stores.All(store => store.Session.m_outlookNamespace == m_outlookNamespace))
            {
                try
                {
                    m_stores.Dispose();
                    m_stores = null;
                }
                catch (Exception) { }
            }

            // Each COM wrapper is released in its own try so a failure in one does not stop the
            // others.
            if (m_outlookNamespace != null)
            {
                try
                {
                    m_outlookNamespace.Dispose();
                    m_outlookNamespace = null;
                }
                catch (Exception) { }
            }

            if (m_outlookApp != null)
            {
                try
                {
                    m_outlookApp.Dispose();
                    m_outlookApp = null;
                }
                catch (Exception) { }
            }

            // IsDisposed is set last, so WaitTillInitiation on this instance from now on reports
            // "Session instance is disposed".
            IsDisposing = false;
            IsDisposed = true;
        }

        private void WaitTillInitiation()
        {
            // Checked first, so a pending retry reports Outlook as offline even when the logon
            // task has finished.
            if (m_retryDate < DateTime.MaxValue)
            {
                throw new Types.Exceptions.OutlookOfflineException("Outlook session: RPC server call retry later.", null);
            }

            // DisposeMembers clears the task, so a null task means this session has been released.
            if (m_initializationTask == null)
            {
                throw new Types.Exceptions.OutlookMapiException("Session instance is disposed.", null);
            }

            // Only a logon that ran to completion returns here; a failed one is rethrown by the
            // wait below.
            if (m_initializationTask.Status == TaskStatus.RanToCompletion)
            {
                return;
            }

            try
            {
                // Waits with the session's own token; DisposeMembers cancels it, which ends the
                // wait with an OperationCanceledException.
                m_initializationTask.Wait(m_cancellationToken.Token);
            }
            catch (AggregateException e)
            {
                // A faulted logon surfaces as AggregateException and is rethrown on every later
                // call, because the task stays faulted.
                if (MapiExceptionHandler.Handle(e))
                {
                    throw;
                }
                throw new Types.Exceptions.OutlookMapiException("Initialization task error.", e);
            }

            // The logon waited for above may have met a busy server meanwhile.
            if (m_retryDate < DateTime.MaxValue)
            {
                throw new Types.Exceptions.OutlookOfflineException("Outlook session: RPC server call retry later.", null);
            }
        }

        private Session Clone()
        {
            // Waiting first makes sure the application and namespace fields are filled before they
            // are copied, and surfaces logon failures to GetSession.
            WaitTillInitiation();
            lock (m_currentSessionLock)
            {
                Session result = new Session();

                // The copy shares the counter array itself, so the increment is seen by the static
                // session and every other copy.
                result.m_refCount = m_refCount;
                result.m_refCount[0]++;
                result.m_lastRefDecreaseTime = m_lastRefDecreaseTime;
                result.m_currentSessionLock = m_currentSessionLock;
                result.m_cancellationToken = m_cancellationToken;
                // The copy shares the task, token and COM objects but starts with its own retry
                // date, IsDisposing and IsDisposed values.
                result.m_initializationTask = m_initializationTask;
                result.m_outlookApp = m_outlookApp;
                result.m_outlookNamespace = m_outlookNamespace;

                result.m_versionNumber = m_versionNumber;

                return result;
            }
        }

        private void StartSession(OutlookConfiguration configuration)
        {
            // A new token per logon, so cancelling an old session does not affect this one.
            m_cancellationToken = new CancellationTokenSource();
            // The logon runs as a long-running task; its result is only observed through
            // WaitTillInitiation.
            m_initializationTask = Priritia.Plugins.CommonPlugin.Plugin.Services.TaskFactory.StartTask( 
                "NetOfficePlugin.Mapi.Session.Logon",
                delegate()
                {
                    try
                    {
                        // Each cancellation check lets DisposeMembers stop the logon between COM
                        // steps and not only before it starts.
                        if (m_cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                        m_outlookApp = new NetOffice.OutlookApi.Application();

                        if (m_cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                        // The namespace is taken from the application just created; both fields
                        // are written here and read by Clone after the task finishes.
                        m_outlookNamespace = (NetOffice.OutlookApi.NameSpace) m_outlookApp.GetNamespace( "MAPI" );

                        if (m_cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }
                        if (m_cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        string profileName = configuration.MapiLogonProfileName;
                        // A configured profile name is used as is unless the configuration asks
                        // for the default profile or gives no name.
                        if (configuration.MapiLogonUseDefaultProfile || (profileName == null))
                        {
                            // When the plugin's prompt-for-profile flag is set, no default is
                            // looked up, so the configured name, possibly null, goes to Logon.
                            if (!OutlookPlugin.HasPromptForProfileSelectionFlag)
                            {
                                OutlookPlugin.Version outlookVersion = OutlookPlugin.GetOutlookVersion();
                                // Application.DefaultProfileName is only read on Outlook 2007 or
                                // later; older versions, or an empty answer, fall back to
                                // OutlookPlugin.GetDefaultProfileName.
                                if (outlookVersion >= OutlookPlugin.Version.Version2007)
                                {
                                    profileName = m_outlookApp.DefaultProfileName;
                                }

                                if (string.IsNullOrEmpty(profileName))
                                {
                                    profileName = OutlookPlugin.GetDefaultProfileName();
                                }
                            }
                        }

                        // A null password is passed as an empty string, and NewSession is false so
                        // Logon does not request a separate new session.
                        m_outlookNamespace.Logon(
                            profileName, configuration.MapiLogonProfilePasswd ?? string.Empty,
                            configuration.MapiLogonInteractive, false
                            );
                    }
                    catch (COMException e)
                    {
                        // The error code of an inner COM exception, when present, takes precedence
                        // over the outer one.
                        int errorCode = e.ErrorCode;
                        COMException innerException = e.InnerException as COMException;
                        if (innerException != null)
                        {
                            errorCode = innerException.ErrorCode;
                        }

                        // Only this code leads to a later retry, and the task then ends normally,
                        // leaving WaitTillInitiation and GetSession to act on the retry date.
                        if (errorCode == unchecked((int) 0x8001010A))
                        {
                            // The server is busy: retry the session creation later.
                            m_retryDate = DateTime.Now.AddSeconds( 30 );
                            e.Handle(Logger.Level.Warn, "Outlook session: RPC server call retry later.");
                        }
                        else
                        {
                            // Any other COM error faults the task, and WaitTillInitiation later
                            // reports it as an initialization error.
                            throw;
                        }
                    }
                }, TaskCreationOptions.LongRunning
                ).Task;
        }

        #endregion
    }

    #endregion
}
