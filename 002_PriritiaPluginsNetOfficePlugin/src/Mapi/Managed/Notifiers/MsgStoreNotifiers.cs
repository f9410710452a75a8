using Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Store;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Notifiers
{
    /// <summary>
    /// Singleton class for Message Store notifications
    /// </summary>
    public class MsgStoreNotifiers : IMsgStoreParent
    {
        #region Members

        private IMsgStoreNotifierCallback m_callback;

        public static MsgStoreNotifiers Instance => m_instance;
        /// <summary>
        /// The instance is created during type initialization, so Instance is never null.
        /// </summary>
        private static MsgStoreNotifiers m_instance = new MsgStoreNotifiers();

        /// <summary>
        /// Replaces the MsgStoreNotifiers instance with a new one
        /// </summary>
        public static void Reset()
        {
            // The callback is discarded. A store opened with the old instance as its parent keeps
            // reporting to that old object.
            m_instance = new MsgStoreNotifiers();
        }

        /// <summary>
        /// Sets the callback. It must be your class implementing IMsgStoreNotifierCallback interface.
        /// </summary>
        public static void InitializeInstance(IMsgStoreNotifierCallback callback)
        {
            m_instance.InternalInitializeInstance(callback);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Register the events.
        /// </summary>
        public bool RegisterEvents(MsgStore msgStore)
        {
            return msgStore.RegisterEvents(m_eventsMask);
        }

        /// <summary>
        /// Unregister the events.
        /// </summary>
        public void UnregisterEvents(MsgStore msgStore)
        {
            // No mask is needed here, because the store ends its own advisory connection.
            msgStore.UnRegisterEvents();
        }

        /// <summary>
        /// Capture events.
        /// </summary>
        public void OnMessageModified(OnMessageModifiedArgs args)
        {
            // Each handler drops its event when no callback has been set.
            m_callback?.OnMessageModified(args);
        }

        /// <summary>
        /// Capture events.
        /// </summary>
        public void OnMessageDeleted(OnMessageDeletedEventArgs args)
        {
            m_callback?.OnMessageDeleted(args);
        }

        /// <summary>
        /// Capture events.
        /// </summary>
        public void OnFolderModified(OnFolderModifiedArgs args)
        {
            m_callback?.OnFolderModified(args);
        }

        /// <summary>
        /// Capture events.
        /// </summary>
        public void OnFolderDeleted(OnFolderDeletedArgs args)
        {
            m_callback?.OnFolderDeleted(args);
        }

        #endregion

        #region Private stuff

        /// <summary>
        /// Moves and copies are requested as well. MsgStore reports a move as a delete followed by
        /// a modification.
        /// </summary>
        private const NotificationEventType m_eventsMask = NotificationEventType.FnevObjectCreated | NotificationEventType.FnevObjectDeleted | NotificationEventType.FnevObjectModified
                                                         | NotificationEventType.FnevObjectMoved | NotificationEventType.FnevObjectCopied;

        private void InternalInitializeInstance(IMsgStoreNotifierCallback callback)
        {
            m_callback = callback;
        }

        #endregion
    }
}
