using Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Table;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Notifiers
{
    /// <summary>
    /// Singleton class for table notifications
    /// </summary>
    public class MapiTableNotifiers : IMapiTableParent
    {
        #region Members

        private IMapiTableNotifierCallback m_callback;

        public static MapiTableNotifiers Instance => m_instance;
        /// <summary>
        /// The instance is created during type initialization, so Instance is never null.
        /// </summary>
        private static MapiTableNotifiers m_instance = new MapiTableNotifiers();

        /// <summary>
        /// Replaces the MapiTableNotifiers instance with a new one
        /// </summary>
        public static void Reset()
        {
            // The callback is discarded. Objects that already hold the old instance keep calling
            // it.
            m_instance = new MapiTableNotifiers();
        }

        /// <summary>
        /// Sets the callback. It must be your class implementing IMapiTableNotifierCallback interface.
        /// </summary>
        public static void InitializeInstance(IMapiTableNotifierCallback callback)
        {
            m_instance.InternalInitializeInstance(callback);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Register the events.
        /// </summary>
        public bool RegisterEvents(MapiTable mapiTable)
        {
            return mapiTable.RegisterEvents(m_eventsMask);
        }

        /// <summary>
        /// Capture events.
        /// </summary>
        public void OnTableModified(OnTableArgs args)
        {
            // With no callback set, table events are dropped.
            m_callback?.OnTableModified(args);
        }

        #endregion

        #region Private stuff

        /// <summary>
        /// Only table-modified events are requested. MapiTable then narrows them further by table
        /// event.
        /// </summary>
        private const NotificationEventType m_eventsMask = NotificationEventType.FnevTableModified;

        private void InternalInitializeInstance(IMapiTableNotifierCallback callback)
        {
            m_callback = callback;
        }

        #endregion
    }
}
