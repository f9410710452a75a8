using System;
using Priritia.Plugins.CommonPlugin.Exceptions;

namespace Priritia.Plugins.NetOfficePlugin.Types.Exceptions
{
    /// <summary>
    /// Base for the plug-in's errors; handlers use the IOutlookException marker to tell them apart
    /// from other exceptions.
    /// </summary>
    public class OutlookException : PluginException, IOutlookException
    {
        /// <summary>
        /// The HRESULT defaults to the generic COM failure code E_FAIL.
        /// </summary>
        public OutlookException(string description, int hr = unchecked((int) 0x80004005), Exception e = null)
            : base(description, hr, e)
        {
        }
    }
}
