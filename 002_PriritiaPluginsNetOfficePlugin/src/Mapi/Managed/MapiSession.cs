using System;
using NetOffice.OutlookApi;
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Store;
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Table;
using Priritia.Utils.ShellContextMenu.Interop;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Raw MAPI session: logs on to the profile through Outlook and takes Outlook's MAPI session
    /// object (NameSpace.MAPIOBJECT), from which the message stores are opened.
    /// </summary>
    public class MapiSession : IDisposable
    {
        private readonly IMapiTableParent m_parent;
        private readonly OutlookConfiguration m_configuration;
        private Application m_application;
        private NameSpace m_namespace;
        private IMapiSession m_session;
        private MapiTable m_storesTable;

        /// <summary>
        /// Logs on with the configured profile, password and dialog settings. A shared session is
        /// used only when the configuration asks for it.
        /// </summary>
        /// <param name="parent">Receives the changes of the message stores table.</param>
        /// <param name="configuration">Logon settings.</param>
        public MapiSession(IMapiTableParent parent, OutlookConfiguration configuration)
        {
            m_parent = parent;
            m_configuration = configuration;
            Library = new MapiLibrary();
            m_application = new Application();
            m_namespace = (NameSpace) m_application.GetNamespace("MAPI");
            m_namespace.Logon(
                configuration.MapiLogonUseDefaultProfile ? null : configuration.MapiLogonProfileName,
                configuration.MapiLogonProfilePasswd ?? string.Empty,
                configuration.MapiLogonInteractive, !configuration.MapiLogonUseSharedSession);
            m_session = (IMapiSession) m_namespace.MAPIOBJECT;
        }

        /// <summary>
        /// The MAPI library functions for the buffers this session's objects return.
        /// </summary>
        public MapiLibrary Library { get; private set; }

        /// <summary>
        /// The store opened by OpenMessageStore, or null.
        /// </summary>
        public MsgStore CurrentStore { get; private set; }

        /// <summary>
        /// The profile's default store, known once OpenMessageStore has read the stores table.
        /// </summary>
        public StoreInfo DefaultStore { get; private set; }

        /// <summary>
        /// Opens a message store found in the stores table: the default store when storeName is
        /// empty, otherwise the store of that display name. The stores table stays open so that
        /// its changes reach the parent given to the constructor.
        /// </summary>
        /// <returns>true when the store is open</returns>
        public bool OpenMessageStore(IMsgStoreParent parent, string storeName)
        {
            CloseMessageStore();
            if (m_session.GetMsgStoresTable(0, out IMapiTable table) != HResult.Ok)
            {
                return false;
            }

            m_storesTable = new MapiTable(m_parent, table, this);
            m_storesTable.RegisterEvents(NotificationEventType.FnevTableModified);
            if (!m_storesTable.SetColumns(new[] { PropTags.PrDisplayName, PropTags.PrEntryid, PropTags.PrDefaultStore })
                || !m_storesTable.SeekRow(BookMark.Beginning, 0))
            {
                return false;
            }

            while (m_storesTable.QueryRows(10, out SRow[] rows))
            {
                foreach (SRow row in rows)
                {
                    string name = row.PropVals[0].AsString;
                    var entryId = new EntryId(row.PropVals[1].AsBinary);
                    bool isDefault = row.PropVals[2].AsBool;
                    if (isDefault)
                    {
                        DefaultStore = new StoreInfo(this, name, entryId);
                    }

                    if (CurrentStore == null && (string.IsNullOrEmpty(storeName) ? isDefault : name == storeName))
                    {
                        // Write access is asked for only when the configuration allows it.
                        uint flags = m_configuration.MapiLogonReadOnly ? 0 : (uint) MapiFlag.BestAccess;
                        if (m_session.OpenMsgStore(new IntPtr(m_configuration.MapiLogonParentWindow), (uint) entryId.Bytes.Length,
                                                   entryId.Bytes, IntPtr.Zero, flags, out IMsgStore store) == HResult.Ok)
                        {
                            CurrentStore = new MsgStore(parent, this, store, entryId, name);
                        }
                    }
                }
            }

            return CurrentStore != null;
        }

        /// <summary>
        /// Closes the store opened by OpenMessageStore and the stores table, ending their events.
        /// </summary>
        public void CloseMessageStore()
        {
            if (CurrentStore != null)
            {
                CurrentStore.UnRegisterEvents();
                CurrentStore = null;
            }

            if (m_storesTable != null)
            {
                m_storesTable.UnRegisterEvents();
                m_storesTable = null;
            }
        }

        /// <summary>
        /// Asks MAPI whether two entry ids name the same object.
        /// </summary>
        public bool CompareEntryIDs(EntryId entryId1, EntryId entryId2)
        {
            return m_session.CompareEntryIDs((uint) entryId1.Bytes.Length, entryId1.Bytes, (uint) entryId2.Bytes.Length, entryId2.Bytes, 0,
                                             out uint result) == HResult.Ok && result != 0;
        }

        /// <summary>
        /// Closes the store and releases the Outlook objects.
        /// </summary>
        public void Dispose()
        {
            CloseMessageStore();
            m_session = null;
            if (m_namespace != null)
            {
                m_namespace.Dispose();
                m_namespace = null;
            }

            if (m_application != null)
            {
                m_application.Dispose();
                m_application = null;
            }
        }
    }
}
