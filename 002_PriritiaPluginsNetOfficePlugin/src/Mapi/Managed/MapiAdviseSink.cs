using System;
using System.Runtime.InteropServices;
using Priritia.Utils.ShellContextMenu.Interop;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Advise sink handed to MAPI: every notification batch goes to the registered handler.
    /// </summary>
    [ComVisible(true)]
    public class MapiAdviseSink : IMapiAdviseSink
    {
        private readonly OnAdviseCallbackHandler m_handler;

        internal MapiAdviseSink(OnAdviseCallbackHandler handler)
        {
            m_handler = handler;
        }

        /// <summary>
        /// Called by MAPI with cNotify NOTIFICATION structures at lpNotifications.
        /// </summary>
        public HResult OnNotify(uint cNotify, IntPtr lpNotifications)
        {
            m_handler(cNotify, lpNotifications);
            return HResult.Ok;
        }
    }
}
