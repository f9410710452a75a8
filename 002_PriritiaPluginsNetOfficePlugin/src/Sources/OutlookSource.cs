using System;
using System.Linq;
using System.Runtime.InteropServices;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.Exception;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.System.Strings;
using Priritia.Common.Logging;
using Priritia.Plugins.CommonPlugin;
using Priritia.Plugins.CommonPlugin.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Mapi;
using Priritia.Plugins.NetOfficePlugin.Mapi.Items;
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Notifiers;
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Store;
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Table;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using Priritia.Utils.Configuration;
using Interop.GalvoviaShared;
using Interop.IndexingPlugins;
using _Items = NetOffice.OutlookApi._Items;

namespace Priritia.Plugins.NetOfficePlugin.Sources
{
  /// <summary>
  /// Outlook implementation of document source
  /// </summary>
  public abstract partial class OutlookSource : DocumentSourceMonitor,
    IConfigurablePlugin,
    IStoreNotifiersCallback, IMsgStoreNotifierCallback, IMapiTableNotifierCallback
  {
    #region Members

    internal abstract OutlookConfiguration Configuration { get; }
    internal abstract SearchPlatformSourceSettings GetSource();
    private readonly object m_sessionLock = new object();
    private Session m_session;
    #endregion

    #region Declarations

    static readonly OutlookExceptionHandler OutlookExceptionHandler = new OutlookExceptionHandler();

    #endregion

    #region Constructor/Destructors/Initializer

    protected OutlookSource()
    {
      ExceptionHandler = OutlookExceptionHandler;
    }
    /// <summary>
    /// Class destructor
    /// </summary>
    ~OutlookSource()
    {
      // The finalizer passes false, so the shared session is disposed only by an explicit Dispose,
      // never on the finalizer thread.
      Dispose(false);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the exception handler.
    /// </summary>
    /// <value>The exception handler.</value>
    internal OutlookExceptionHandler ExceptionHandler { get; private set; }

    /// <summary>
    /// Gets a value indicating whether this instance is available.
    /// </summary>
    protected override bool InternalIsAvailable
    {
      get
      {
        try
        {
          // Availability depends only on OutlookPlugin, not on whether a session exists yet.
          return OutlookPlugin.IsAvailable();
        }
        catch (Exception ex)
        {
          // Handle returns true when the exception must propagate. Otherwise the source reports
          // itself as unavailable.
          if (ExceptionHandler.Handle(ex))
            throw;
        }

        return false;
      }
    }

    /// <summary>
    /// Gets the Session object for the current thread.
    /// </summary>
    protected Session Session
    {
      get
      {
        lock(m_sessionLock)
        {
          // The session is created lazily on first use after construction or after ResetSession.
          // It is held under the lock so concurrent notification threads share one instance.
          m_session = m_session ?? Session.GetSession(Session.CreationOption.GetAvailableExistingOrCreate, Configuration);
          return m_session;
        }
      }
    }

    #endregion Properties

    #region Implementation of IConfigurablePlugin

    /// <summary>
    /// Sets the config.
    /// </summary>
    /// <param name="pluginConfig">The plugin config.</param>
    public void SetConfig(IPropertyList pluginConfig)
    {
      try
      {
        Configuration.SetConfig(pluginConfig);
      }
      catch (Exception ex)
      {
        // A configuration error is rethrown only when the handler decides so. Otherwise the
        // previous settings stay in effect.
        if (ExceptionHandler.Handle(ex, "SetConfig failed."))
          throw;
      }
    }

    #endregion Implementation of IConfigurablePlugin

    #region Interface DocumentSourceMonitor

    /// <summary>
    /// Starts the monitoring.  
    /// </summary>
    public override void InternalStartMonitoring(object /*SourceUriList*/ sourcesToMonitor, object /*SourceUriList*/ sourcesToExclude)
    {
      // Monitoring is driven by the MAPI notifier callbacks instead, so the platform's start
      // request is always refused with E_UNEXPECTED.
      throw new OutlookException("Monitoring not supported.", unchecked((int) 0x8000FFFFL)).Describe("Source", this.GetType().FullName);
    }

    /// <summary>
    /// Stops monitoring the document set.
    /// </summary>
    public override void InternalStopMonitoring()
    {
      // Always refused, matching InternalStartMonitoring.
      throw new OutlookException("Monitoring not supported.", unchecked((int) 0x8000FFFFL)).Describe("Source", this.GetType().FullName);
    }

    #endregion

    #region IElementsManager (folder and item support)

    /// <summary>
    /// Gets a value indicating whether the folder is supported by the outlook source to be indexed.
    /// </summary>
    /// <param name="folder">The folder.</param>
    /// <returns>
    /// 	<c>true</c> if the folder is supported; otherwise, <c>false</c>.
    /// </returns>
    public virtual bool IsFolderSupported(Folder folder)
    {
      // Default implementation is to support all folders
      return true;
    }

    /// <summary>
    /// Indicates if the provided item is supported by the source.
    /// </summary>
    /// <param name="item">The item.</param>
    public virtual bool IsItemSupported(Item item)
    {
      // Default implementation is not to support items
      return false;
    }

    public bool IsElementSupported(FolderUri folderUri)
    {
      // A FolderUri may actually be an ItemUri. In that case the item takes precedence, and the
      // folder is only looked up when no item was found.
      ItemUri itemUri = folderUri as ItemUri;

      Item item = null;
      Folder folder = null;

      if (itemUri != null)
        item = GetItem(itemUri);

      // If the exact folder no longer exists, the nearest existing parent decides support. That
      // lets deleted or moved folders still be judged by their container.
      if (item == null && folderUri != null)
        folder = GetFolderAtExactSameLocation(folderUri) ?? GetNearestParentFolder(folderUri);

      // The finally must dispose whatever COM wrappers were acquired, on every return path.
      try
      {
        // Neither an item nor any ancestor folder resolved, so the element is treated as
        // unsupported.
        if (folder == null && item == null)
          return false;

        if (folder != null && !IsFolderSupported(folder))
          return false;

        if (item != null && !IsItemSupported(item))
          return false;

        return true;
      }
      finally
      {
        // Wrappers are disposed here rather than with using, because both are optional and
        // assigned conditionally above.
        if (item != null)
          item.Dispose();

        if (folder != null)
          folder.Dispose();
      }
    }

    #endregion IElementsManager (folder and item support)

    #region IStoreNotifiersCallback Members

    void IMsgStoreNotifierCallback.OnMessageModified(OnMessageModifiedArgs args)
    {
      // With no monitoring callback registered there is nobody to notify, so no MAPI work is done.
      if (MonitoringCallback == null)
        return;

      int attempts = 1;
      // Runs once unless an OutlookOfflineException resets the session and raises attempts to 2,
      // which gives exactly one retry. The counter is bumped in the condition, so in the catch i
      // equals the number of the attempt that just failed.
      for (int i = 0; i++ < attempts;)
      {
        try
        {
          // Returning here leaves the retry loop entirely. A false result means the element is
          // outside indexed sources, not a failure.
          if (IsIncluded(args.ItemUri) == false)
            return;

          using (Item item = GetItem(args.ItemUri))
          {
            // All three checks are needed: the item may have vanished, may lack a URI, or may be
            // excluded by a subclass.
            if (item == null || item.ItemUri == null || IsElementSupported(item.ItemUri) == false)
              return;

            // Outlook doesn't report content modifications for message that also modify the RecipientStatus
            // so we always report all modifications as both content or status modifications.
            string itemUri = item.ItemUri.ToString();
            MonitoringCallback.OnElementModified(MonitoringElementType.ELEMENT_TYPE_DOCUMENT, itemUri);
          }
        }
        catch (OutlookOfflineException ex)
        {
          // Unfortunately the MAPI session may be a bit instable over time and we can get temporary
          // errors such as OL_PROVIDER_OFFLINE or MAPI_E_NOT_FOUND.  To workaround this problem
          // we will try to restart the session, otherwise the monitoring may fail silently.
          ResetSession();
          attempts = 2;

          // On the first failure i is 1 and attempts is now 2, so the loop retries on a fresh
          // session. On the second failure i equals attempts and falls through to logging, so the
          // loop never runs a third time.
          if (i != attempts) continue;

          // Failed to restart the session
          ex.Handle(Logger.Level.NotImportant, "Failed to process monitored modified document. Restarting session.")
            .Describe("ItemUri", args.ItemUri.ToString());
        }
        catch (COMException ex)
        {
          ex.Handle(Logger.Level.NotImportant, "Failed to process monitored modified document.")
            .Describe("ItemUri", args.ItemUri.ToString());
        }
        catch (Exception ex)
        {
          ex.Handle(Logger.Level.NotImportant, "Failed to process monitored modified document.");
        }
      }
    }

    void IMsgStoreNotifierCallback.OnMessageDeleted(OnMessageDeletedEventArgs args)
    {
      if (MonitoringCallback == null)
        return;

      int attempts = 1;
      // Same single-retry loop as OnMessageModified: one pass, plus one more only after an offline
      // failure has reset the session.
      for (int i = 0; i++ < attempts;)
      {
        try
        {
          if (IsIncluded(args.ItemUri) == false)
            return;

          // The notification's URI may lack the full folder path. It is rebuilt from the nearest
          // parent folder that still exists, since the item itself can no longer be opened.
          ItemUri itemUri = GetFullItemUriFromDeletedItem(args.ItemUri);
          // No parent folder could be resolved, so the deletion cannot be pinned to a document
          // URI. The folder is reported as modified instead, so the indexer rescans it.
          if (itemUri == null)
          {
            OnFolderModified(args.ItemUri);
            return;
          }

          if (IsElementSupported(itemUri) == false)
            return;

          MonitoringCallback.OnElementRemoved(MonitoringElementType.ELEMENT_TYPE_DOCUMENT, itemUri.ToString());
        }
        catch (OutlookOfflineException ex)
        {
          // Unfortunately the MAPI session may be a bit instable over time and we can get temporary
          // errors such as OL_PROVIDER_OFFLINE or MAPI_E_NOT_FOUND.  To workaround this problem
          // we will try to restart the session, otherwise the monitoring may fail silently.
          ResetSession();
          attempts = 2;

          if (i != attempts) continue;

          // Failed to restart the session
          ex.Handle(Logger.Level.NotImportant, "Failed to process monitored deleted document. Restarting session.")
            .Describe("ItemUri", args.ItemUri);
        }
        catch (COMException)
        {          
          // A COM failure while resolving the deleted item is not logged. It falls back to a
          // folder-modified report so the change is not lost. The exception is swallowed and the
          // loop ends because attempts stays 1.
          OnFolderModified(args.ItemUri);
        }
        catch (Exception ex)
        {
          ex.Handle(Logger.Level.NotImportant, "Failed to process monitored deleted document.")
            .Describe("ItemUri", args.ItemUri);
        }
      }
    }

    void IMsgStoreNotifierCallback.OnFolderModified(OnFolderModifiedArgs args)
    {
      if (MonitoringCallback == null)
        return;

      OnFolderModified(args.FolderUri);
    }

    void IMsgStoreNotifierCallback.OnFolderDeleted(OnFolderDeletedArgs args)
    {
      if (MonitoringCallback == null)
        return;

      int attempts = 1;
      // Same single-retry loop as the message handlers. Only OutlookOfflineException triggers the
      // second pass.
      for (int i = 0; i++ < attempts;)
      {
        try
        {
          if (IsIncluded(args.FolderUri) == false)
            return;

          // The deleted folder cannot be opened, so its full URI is rebuilt by joining its
          // FolderId onto the nearest surviving parent's URI.
          FolderUri folderUri = GetFullFolderUriForDeletedFolder(args.FolderUri);
          if (folderUri == null)
          {
            OnFolderModified(args.FolderUri);
            return;
          }

          if (IsElementSupported(folderUri) == false)
            return;

          MonitoringCallback.OnElementRemoved(MonitoringElementType.ELEMENT_TYPE_SOURCE, folderUri.ToString());
        }
        catch (OutlookOfflineException ex)
        {
          // Unfortunately the MAPI session may be a bit instable over time and we can get temporary
          // errors such as OL_PROVIDER_OFFLINE or MAPI_E_NOT_FOUND.  To workaround this problem
          // we will try to restart the session, otherwise the monitoring may fail silently.
          ResetSession();
          attempts = 2;

          if (i != attempts) continue;

          // Failed to restart the session
          ex.Handle(Logger.Level.NotImportant, "Failed to process monitored deleted folder. Restarting session.")
            .Describe("FolderUri", args.FolderUri);
        }
        catch (COMException)
        {          
          // Any COM error is reported as a modification of the folder URI so the indexer can
          // reconcile it. OnFolderModified has its own retry and error handling.
          OnFolderModified(args.FolderUri);
        }
        catch (Exception ex)
        {
          ex.Handle(Logger.Level.NotImportant, "Failed to process monitored deleted folder.")
            .Describe("FolderUri", args.FolderUri);
        }
      }
    }

    #endregion

    #region IMapiTableNotifierCallback Members

    void IMapiTableNotifierCallback.OnTableModified(OnTableArgs args)
    {
    }

    #endregion IMapiTableNotifierCallback Members

    internal IDocumentInfo ProvideItemDocumentInfo(Item item, IDocumentInfo documentInfo = null)
    {
      if (documentInfo == null)
        documentInfo = Plugin.Services.PluginsEntryPoint.CreateDocumentInfo();
      // When documentInfo is null a new one is created from the plugin entry point. Either way,
      // the filled instance is returned.
      item.PushInto(documentInfo);
      return documentInfo;
    }

    protected void ResetSession()
    {
      // Dispose and clearing happen under the same lock as the Session getter. Another thread
      // therefore never receives a disposed session; the next access builds a new one.
      lock(m_sessionLock)
      {
        // No session is held before the first use or after a previous reset, so a null session
        // must be tolerated.
        if (m_session != null)
          m_session.Dispose();
        m_session = null;
      }
    }

    /// <summary>
    /// Enumerates the folders or messages of the specified source URI.
    /// This method will be called only if IsAvailable() returned true.
    /// </summary>
    /// <param name="sourceUri">The source URI to enumerate, could be partial URI or NULL to specify the top level source.
    /// This method will be called only if IsAvailable() returned true.</param>
    /// <param name="sourceEnumCallback">The source enum callback interface.</param>
    /// <param name="enumFlags">Flag indicating the type of enumeration to perform. Can be documents or sources or both</param>
    protected override void InternalEnumElements(SysUri sourceUri, DocumentSourceEnumCallback sourceEnumCallback, EnumerationFlags enumFlags)
    {
      try
      {
        // Check the session
        Session.CheckIsAvailable();
        // Check the source
        if (StringType.IsNullOrEmpty(sourceUri))
        {
          // A null or empty URI means the top level, so the stores themselves are enumerated
          // instead of a folder.
          EnumStore(sourceEnumCallback, enumFlags);
        }
        else
        {
          // The second argument is passed as true, here and in the other Parse calls.
          var folderUri = StoreUri.Parse(sourceUri, true);
          // Get the folder
          using (Folder folder = Session.GetFolder(folderUri))
          {
            if (folder == null)
              throw new OutlookMapiException().Describe("MAPI folder not found.", "StoreUri", folderUri);
            // A folder without a store cannot be checked against the configuration, so it is an
            // error rather than an empty result.
            if (folder.Store == null)
              throw new OutlookMapiException().Describe("Store could not be null.", "StoreUri", folderUri);
            // Throws for stores the configuration excludes, which aborts the whole enumeration of
            // that URI.
            folder.Store.ThrowIfNotSupported(Configuration);
            // Enumerate the sources below the folder
            EnumFolder(folder, sourceEnumCallback, enumFlags);
          }
        }
      }
      catch (Exception ex)
      {
        if (ExceptionHandler.Handle(ex))
          throw;
      }
    }

    /// <summary>
    /// Gets the source properties of the specified source URI.
    /// </summary>
    /// <param name="sourceUri">The source URI to retrieve the properties of.</param>
    /// <param name="sourceProperties">The list of source properties to fill.</param>
    protected override void InternalGetSourceProperties(SysUri sourceUri, PropertyList sourceProperties)
    {
      try
      {
        // Check the session
        Session.CheckIsAvailable();
        // The top-level source has no properties to provide, so an empty URI succeeds with nothing
        // filled.
        if (StringType.IsNullOrEmpty(sourceUri)) return;

        StoreUri folderUri = StoreUri.Parse(sourceUri, true);
        // Get the folder
        using (Folder folder = Session.GetFolder(folderUri))
        {
          if (folder == null)
            throw new OutlookMapiException().Describe("MAPI folder not found.", "StoreUri", folderUri);
          if (folder.Store == null)
            throw new OutlookMapiException().Describe("Store could not be null.", "StoreUri", folderUri);
          folder.Store.ThrowIfNotSupported(Configuration);

          // The root folder stands for the store itself, so it gets store-level properties.
          if (folder.IsRoot)
            ProvideStoreProperties(folder.Store, sourceProperties);
          else
            ProvideFolderProperties(folder, sourceProperties);
        }
      }
      catch (Exception ex)
      {
        if (ExceptionHandler.Handle(ex))
          throw;
      }
    }

    /// <summary>
    /// Gets the specified document's data in the requested format.
    /// Note: This method will get called only if IOfficeSource::IsSupportedFormat() returned true.
    /// </summary>
    /// <param name="documentUri">The document's URI to retrieve the data of.</param>        
    /// <param name="requestedDocumentData">The requested data flags (content, info, properties).</param>
    /// <param name="documentInfo">The document's info data to fill if requested.</param>
    /// <param name="documentPropertyList">The document properties to fill if requested.</param>
    /// <param name="requestedFormat">The requested document content format.</param>
    /// <param name="stateControl">The plugin state control interface.</param>
    /// <returns>The document's content in the requested format or NULL is not requested or not supported</returns>
    protected override object InternalGetDocumentData(SysUri documentUri, ElementDataFlags requestedDocumentData, IDocumentInfo documentInfo, PropertyList documentPropertyList, DocumentContentFormat requestedFormat, IStateControl stateControl)
    {
      try
      {
        object providedContent = null;
        // Get the item
        ItemUri itemUri = ItemUri.Parse(documentUri, true);
        using (Item item = Session.GetItem(itemUri))
        {
          // GetItem gives null for an entry id Outlook no longer knows.
          if (item == null)
            throw new OutlookObjectNotFoundException("Item not found for URI.").Describe("ItemUri", itemUri);
          // Extract the content
          if (requestedDocumentData.HasFlag(ElementDataFlags.PROVIDE_CONTENT))
          {
            // For the MAPI format the URI itself is returned as content, leaving the consumer to
            // open the message.
            if (requestedFormat.Equals(OutlookPlugin.ContentFormatMapi))
              providedContent = documentUri;
            else if (requestedFormat.Equals(DocumentContentFormat.Storage))
              throw new NotSupportedException("Storage document format is not supported.");
            else if (requestedFormat.Equals(DocumentContentFormat.Stream))
              providedContent = new ComStream(item.ContentStream());
            else
              throw new PluginInvalidArgumentException("requestedFormat", null);
          }
          // Extract the info
          if (requestedDocumentData.HasFlag(ElementDataFlags.PROVIDE_INFO)
              && documentInfo != null)
          {
            ProvideItemDocumentInfo(item, documentInfo);
          }
          // Fill the document property list
          if (requestedDocumentData.HasFlag(ElementDataFlags.PROVIDE_PROPERTIES)
              && documentPropertyList != null)
          {
            ProvideItemProperties(item, documentPropertyList);
          }
        }
        // Null is returned when content was not requested, even if info or properties were filled.
        return providedContent;
      }
      catch (Exception ex)
      { 
        if (ExceptionHandler.Handle(ex))
          throw;
      }

      return null;
    }

    /// <summary>
    /// Gets a list of formats the source can provide document content with, or NULL to use the OS's IFilters.
    /// Note: This method is expected to be called only once and to return always the same list.
    /// Note: The document content formats should be returned in "order of preference", where the one
    ///       the source is able to provide faster is first in the list.
    /// Note: This method will be called only if IsAvailable() returned true.
    /// </summary>
    /// <param name="documentUri">The document's URI to retrieve the content format of.</param>
    /// <returns>
    ///   Text format and text stream must to be always supported and must be first in the list.
    /// </returns>
    protected override DocumentContentFormatList InternalGetDocumentContentFormats(SysUri documentUri)
    {
      try
      {
        CheckIsAvailable();

        // Listed in order of preference: the MAPI format first, then the stream format.
        var contentFormats = new DocumentContentFormatList
          {
            OutlookPlugin.ContentFormatMapi,
            DocumentContentFormat.Stream
          };
        return contentFormats;
      }
      catch (Exception ex)
      {
        if (ExceptionHandler.Handle(ex))
          throw;
      }

      return null;
    }

    /// <summary>
    /// Determines whether the specified content format is supported.
    /// </summary>
    /// <param name="documentUri">The document URI.</param>
    /// <param name="requestedFormat">The requested format.</param>
    protected override bool IsSupportedFormat(SysUri documentUri, DocumentContentFormat requestedFormat)
    {
      // Must agree with InternalGetDocumentContentFormats; a format accepted here but missing
      // there would not be offered.
      return  requestedFormat.Equals(OutlookPlugin.ContentFormatMapi)
              || requestedFormat.Equals(DocumentContentFormat.Stream);
    }

    /// <summary>
    /// To be implemented in subclasses to perform resource clean up.
    /// </summary>
    /// <param name="disposing">true if the method is called for true Dispose.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Dispose of the Session, since stopping monitoring may be performed from a thread we don't
        // want the main thread too keep the MAPI session alive. The lock is the Session getter's.
        lock (m_sessionLock)
        {
          if (m_session != null)
          {
            m_session.Dispose();
            m_session = null;
          }
        }
      }

      base.Dispose(disposing);
    }

    private void OnFolderModified(FolderUri folderUri)
    {
      if (MonitoringCallback == null)
        return;

      int attempts = 1;
      // Single-retry loop. Unlike the other handlers, a COMException here may be rethrown if
      // MapiExceptionHandler asks for it, and that escapes the loop.
      for (int i = 0; i++ < attempts;)
      { 
        try
        {
          if (IsIncluded(folderUri) == false)
            return;

          using (Folder folder = GetFolder(folderUri))
          {
            if (folder == null || IsElementSupported(folder.FolderUri) == false)
              return;

            MonitoringCallback.OnElementModified(MonitoringElementType.ELEMENT_TYPE_SOURCE, folder.FolderUri.ToString());
          }
        }
        catch (OutlookOfflineException ex)
        {
          // Unfortunately the MAPI session may be a bit instable over time and we can get temporary
          // errors such as OL_PROVIDER_OFFLINE or MAPI_E_NOT_FOUND.  To workaround this problem
          // we will try to restart the session, otherwise the monitoring may fail silently.
          ResetSession();
          attempts = 2;

          if (i != attempts) continue;

          // Failed to restart the session
          ex.Handle(Logger.Level.NotImportant, "Failed to process monitored modified source. Restarting session.")
            .Describe("FolderUri", folderUri);
        }
        catch(COMException ex)
        {
          // Only COM errors the MAPI handler says to propagate leave this method. All other COM
          // errors are logged and the loop ends.
          if (MapiExceptionHandler.Handle(ex))
            throw;

          ex.Handle(Logger.Level.NotImportant, "Failed to process monitored modified source.")
            .Describe("FolderUri", folderUri);
        }
        catch (Exception ex)
        {
          ex.Handle(Logger.Level.NotImportant, "Failed to process monitored modified source.")
            .Describe("FolderUri", folderUri);
        }
      } 
    }

    private bool IsIncluded(FolderUri folderUri)
    {
      // Falls back to the nearest parent so that URIs of elements that were just deleted can still
      // be checked against the indexed-source settings.
      using (Folder folder = (GetFolderAtExactSameLocation(folderUri) ?? GetNearestParentFolder(folderUri)))
      {
        if (folder == null)
          return false;

        // Special folders flagged as ignored are excluded even if their path is configured as
        // indexed.
        if (folder.IsIgnoredSpecial())
          return false;

         SearchPlatformSourceSettings source = GetSource();
         // Inclusion is decided by the folder's own URI string, so for an item URI the containing
         // folder's settings apply.
         return source.IsSourceIndexed(folder.FolderUri.ToString());
      }
    }

    private ItemUri GetFullItemUriFromDeletedItem(ItemUri itemUri)
    {
      using (Folder folder = GetNearestParentFolder(itemUri))
      {
        if (folder == null)
          return null;

        return folder.FolderUri.Join(itemUri.ItemId);
      }
    }

    private FolderUri GetFullFolderUriForDeletedFolder(FolderUri folderUri)
    {
      using (Folder folder = GetNearestParentFolder(folderUri))
      {
        if (folder == null)
          return null;

        return folder.FolderUri.Join(folderUri.FolderId);
      }
    }

    private Folder GetFolderAtExactSameLocation(StoreUri storeUri)
    {
      try
      {
        return Session.GetFolderAtExactSameLocation(storeUri);
      }
      catch (OutlookException)
      {
        return null;
      }
    }

    private Folder GetFolder(StoreUri uri)
    {
      try
      {
        return Session.GetFolder(uri);
      }
      catch (OutlookException)
      {
        return null;
      }
    }

    private Folder GetNearestParentFolder(StoreUri uri)
    {
      try
      {
        return Session.GetNearestParentFolder(uri);
      }
      catch (OutlookException)
      {
        return null;
      }
    }

    private Item GetItem(ItemUri uri)
    {
      return Session.GetItem(uri);
    }

    private void CheckIsAvailable()
    {
      if (InternalIsAvailable == false)
        throw new OutlookOfflineException("Outlook is unavailable.", null);
    }

    /// <summary>
    /// Enumerates the sub folders of the root folder and eventually in-box folder
    /// </summary>
    /// <param name="sourceEnumCallback">The callback to provide found folders to.</param>
    /// <param name="enumFlags">Flag indicating whether to enumerate only folders, documents or both</param>    
    private void EnumStore(DocumentSourceEnumCallback sourceEnumCallback, EnumerationFlags enumFlags)
    {
      // Only store sources exist at the top level. With ENUM_SOURCES absent nothing is reported,
      // even when documents are requested.
      if (!enumFlags.HasFlag(EnumerationFlags.ENUM_SOURCES))
        return;

      Stores stores = Session.GetAllStores();
      foreach (Store store in stores)
      {
        try
        {
          // CheckStatus runs before each store, so cancellation stops between stores.
          sourceEnumCallback.CheckStatus();

          // The default store is always kept even when it is marked excluded.
          if (!store.IsDefault && store.IsExcluded)
            continue;

          ProcessStore(store, sourceEnumCallback);
        }
        catch (OutlookException ex)
        {
          ex.Handle(Logger.Level.NotImportant, "NetOffice:\u00A0Mapi EnumStore: skipping store.");
        }
      }
    }

    /// <summary>
    /// Enumerates the sub folders, documents or both of the provided folder
    /// </summary>
    /// <param name="folder">The folder to enumerate</param>
    /// <param name="sourceEnumCallback">The callback to provide found folders and/or documents to. The callback folders and docs are set by the caller on this method call</param>
    /// <param name="enumFlags">Flag indicating whether to enumerate only folders, documents or both</param>    
    private void EnumFolder(Folder folder, DocumentSourceEnumCallback sourceEnumCallback, EnumerationFlags enumFlags)
    {
      // Enumerate the folder's sub folders
      if (enumFlags.HasFlag(EnumerationFlags.ENUM_SOURCES))
      {
        using (Folders folders = folder.Folders)
        {
          // Outlook collections are 1-based, so i runs from 1 to Count inclusive.
          for (int i = 1; i <= folders.Count; i++)
          {
            Folder subFolder = null;
            try
            {
              subFolder = folders[i];

              // Runs after each subfolder is fetched and before it is used. The finally still
              // disposes that subfolder on every path.
              sourceEnumCallback.CheckStatus();
              // Hidden folders, ignored special folders and those IsEnumerable rejects are skipped
              // without being reported.
              if (subFolder.IsHidden || subFolder.IsIgnoredSpecial() || subFolder.IsEnumerable(this) == false)
                   continue;

              ProcessFolder(subFolder, sourceEnumCallback);
            }
            catch (OutlookException ex)
            {
              ex.Handle(Logger.Level.NotImportant, "NetOffice:\u00A0Mapi EnumFolder: skipping folder.");
              continue;
            }
            finally
            {
              if (subFolder != null)
                subFolder.Dispose();
            }
          }
        }
      }

      // Enumerate the folder's items
      if (enumFlags.HasFlag(EnumerationFlags.ENUM_DOCUMENTS) && IsFolderSupported(folder))
      {
        EnumFolderItems(folder, sourceEnumCallback);
      }
    } // EnumFolder

    private void EnumFolderItems(Folder folder, DocumentSourceEnumCallback sourceEnumCallback)
    {
      StoreId id = folder.Store.StoreId;
      // The store id is needed to build each Item, so a missing id aborts the whole folder.
      if (id == null)
        throw new OutlookMapiException().Describe("Store could not be null.", "FolderUri", folder.FolderUri);

      using (_Items mapiItems = folder.MapiItems)
      {
        // The mapi items is a dynamically loaded index of items.
        // Items at a given index will be different depending on if a new item
        // was added/removed at the beginning of the folder since the last enumeration.
        for (int j = 1; j <= mapiItems.Count; j++)
        {
          NetOffice.COMObject outlookItem = null;
          try
          {                        
            // Entries that are not NetOffice COM objects are logged and skipped.
            outlookItem = mapiItems[j] as NetOffice.COMObject;
            if (outlookItem == null)
            {
              // If item is null it's probably not supported by this source, continue to next
              new Exception().Handle(Logger.Level.NotImportant, "NetOffice:\u00A0Mapi EnumItems: Invalid MapiItem. Skip it.");
              continue;
            }

            using (Item item = ItemFactory.GetItemFromNetOfficeItem(outlookItem, Session, id))
            {
              sourceEnumCallback.CheckStatus();

              if (IsItemSupported(item) == false)
                continue;

              ProcessItem(item, sourceEnumCallback);
            }
          }
          catch (OutlookException ex)
          {
            // On success the wrapped outlookItem is left to the Item's using block. On a caught
            // exception it is disposed here so it is not leaked.
            if (outlookItem != null)
              outlookItem.Dispose();

            ex.Handle(Logger.Level.NotImportant, "NetOffice:\u00A0Mapi EnumItems: skipping item.");
          }
          catch (NotSupportedException ex)
          {
            if (outlookItem != null)
              outlookItem.Dispose();

            ex.Handle(Logger.Level.NotImportant, "NetOffice:\u00A0Mapi EnumItems: Not supported item. Skip it.");
          }
        }
      }
    }

    private void ProcessStore(Store store, DocumentSourceEnumCallback sourceEnumCallback)
    {
      // Unsupported stores are skipped silently, without reporting the source.
      if (store.IsSupported(Configuration) == false)
        return;

      // Send NEW_SOURCE message to see if the client wants to enum the folder and its subitems
      ElementDataFlags ret = sourceEnumCallback.OnSourceFound(store.SourceName);
      // The client's reply decides whether properties are wanted. Without PROVIDE_PROPERTIES the
      // store is announced but no data is sent.
      if (!ret.HasFlag(ElementDataFlags.PROVIDE_PROPERTIES))
        return;

      // Fill the store properties
      var storeProperties = ProvideStoreProperties(store);

      // Send SOURCE_DATA message to provide the store properties
      sourceEnumCallback.ProvideSourceData(store.SourceName, storeProperties);
    }

    private void ProcessFolder(Folder folder, DocumentSourceEnumCallback sourceEnumCallback)
    {
      // Send NEW_SOURCE message to see if the client wants to enum the folder and its subitems
      ElementDataFlags ret = sourceEnumCallback.OnSourceFound(folder.SourceName);
      // Properties are built only on request, because reading them costs MAPI calls.
      if (!ret.HasFlag(ElementDataFlags.PROVIDE_PROPERTIES))
        return;

      // Fill the folder properties
      var folderProperties = ProvideFolderProperties(folder);

      // Send SOURCE_DATA message to provide the folder properties
      sourceEnumCallback.ProvideSourceData(folder.SourceName, folderProperties);
    }
  }
}
