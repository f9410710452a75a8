using System;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Notifiers
{
    /// <summary>
    /// Provide them a clean interface for the notifications that we cannot work directly with callbacks.
    /// It supports Message Store and Mapi Table notifications.
    /// -Use the interfaces IStoreNotifiersCallback and IMapiNotifierCallback to process the notifications.
    /// -It works with 32 and 64 bits.
    /// </summary>
    public class Notifiers : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of notifiers class.
        /// </summary>
        /// <param name="callback">implement the interface IStoreNotifiersCallback to receive the notification</param>
        /// <param name="configuration">configuration to connect with Outlook</param>
        /// <param name="storeName">To receive notifications from a message store other than the default: store name, leave empty to handle default store</param>
        public Notifiers(IStoreNotifiersCallback callback, OutlookConfiguration configuration, string storeName = "")
        {
            m_storeName = storeName;
            // MsgStoreNotifiers is a process-wide singleton. Constructing another Notifiers
            // replaces the callback for every instance.
            MsgStoreNotifiers.InitializeInstance(callback);
            MapiTableNotifiers.InitializeInstance(callback);
            // The table notifier singleton is handed to the session at this point. A later Reset
            // of that class does not reach this session.
            Session = new MapiSession(MapiTableNotifiers.Instance, configuration);
        }

        /// <summary>
        /// Used to connect to Outlook.
        /// </summary>
        public MapiSession Session { private set; get; }

        private readonly string m_storeName;
        private bool m_isMessageStoreOpened;

        /// <summary>
        /// Call this method before RegisterEvents.
        /// </summary>
        /// <returns>true if the message store opened successfully</returns>
        public bool OpenMessageStore()
        {
            // RegisterEvents checks this flag, so the store must be opened first.
            m_isMessageStoreOpened = Session.OpenMessageStore(MsgStoreNotifiers.Instance, m_storeName);
            return m_isMessageStoreOpened;
        }

        /// <summary>
        /// it is not necessary to use this method.
        /// Use it to close the message store.
        /// </summary>
        public void CloseMessageStore()
        {
            Session.CloseMessageStore();
        }

        private bool m_isRegisteredEvents;

        /// <summary>
        /// Register the events to be received by IStoreNotifiersCallback.
        /// </summary>
        public void RegisterEvents()
        {
            // If the store is not open, this does nothing and leaves the registration flag
            // unchanged.
            if (m_isMessageStoreOpened && Session.CurrentStore != null)
            {
                m_isRegisteredEvents = MsgStoreNotifiers.Instance.RegisterEvents(Session.CurrentStore);
            }
        }

        /// <summary>
        /// Do not use this method to unregister events.
        /// Events are automatically unregistered by Dispose method.
        /// </summary>
        public void UnregisterEvents()
        {
            if (m_isMessageStoreOpened && m_isRegisteredEvents && Session.CurrentStore != null)
            {
                MsgStoreNotifiers.Instance.UnregisterEvents(Session.CurrentStore);
            }
            // The flag is cleared even when nothing was unregistered, so calling this again is
            // harmless.
            m_isRegisteredEvents = false;
        }

        /// <summary>
        /// Unregisters events and releases all MAPI object references from session.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            // A second Dispose finds the session already released and does nothing.
            if (disposing && Session != null)
            {
                // Events must be unregistered before the session is disposed, because the
                // unregister step reads Session.CurrentStore.
                UnregisterEvents();
                Session.Dispose();
                // After this, every member that touches Session throws NullReferenceException.
                Session = null;
                // Only the message store singleton is replaced. Its callback is lost, so a new
                // Notifiers must supply one again.
                MsgStoreNotifiers.Reset();
            }
        }
    }
}
