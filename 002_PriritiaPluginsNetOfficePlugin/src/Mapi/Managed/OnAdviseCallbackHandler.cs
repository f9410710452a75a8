using System;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// OnAdvise callback delegate.
    /// </summary>
    internal delegate void OnAdviseCallbackHandler(uint notifyCount, IntPtr notifications);
}
