using System;
using System.Runtime.InteropServices;
using Priritia.Utils.ShellContextMenu.Interop;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Base of the wrapped MAPI objects that send notifications: holds the MAPI object and the one
    /// advisory connection made for it.
    /// </summary>
    public abstract class MapiInterface
    {
        private MapiAdviseSink m_adviseSink;
        private uint m_connection;

        protected MapiInterface(object mapiInstance)
        {
            MapiInstance = mapiInstance;
        }

        /// <summary>
        /// The wrapped MAPI object.
        /// </summary>
        protected object MapiInstance { get; private set; }

        /// <summary>
        /// Registers an advise sink for the events of eventMask on the MAPI object.
        /// </summary>
        internal abstract HResult Advise(uint eventMask, MapiAdviseSink ptrAdviseSink, out uint connectionIdentifier);

        /// <summary>
        /// Ends the advisory connection.
        /// </summary>
        internal abstract void Unadvise(uint connectionIdentifier);

        /// <summary>
        /// Receives the notifications the sink is given.
        /// </summary>
        internal abstract void OnNotifyCallback(uint notifyCount, IntPtr notifications);

        /// <summary>
        /// Starts receiving the events of eventsMask through OnNotifyCallback. A second call while
        /// registered does nothing and reports success.
        /// </summary>
        /// <returns>true when the events are registered</returns>
        public bool RegisterEvents(NotificationEventType eventsMask)
        {
            if (m_adviseSink != null)
            {
                return true;
            }

            // The sink is kept in a field so it stays alive as long as MAPI may call it.
            var sink = new MapiAdviseSink(OnNotifyCallback);
            if (Advise((uint) eventsMask, sink, out m_connection) != HResult.Ok)
            {
                return false;
            }

            m_adviseSink = sink;
            return true;
        }

        /// <summary>
        /// Ends the registration made by RegisterEvents, if any.
        /// </summary>
        public void UnRegisterEvents()
        {
            if (m_adviseSink == null)
            {
                return;
            }

            Unadvise(m_connection);
            m_adviseSink = null;
        }

        /// <summary>
        /// Reads a structure of the given type at ptr, or returns null when it cannot be read.
        /// </summary>
        protected static object TryMarshalPtrToStructure(IntPtr ptr, Type structureType)
        {
            try
            {
                return Marshal.PtrToStructure(ptr, structureType);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
