using System;

namespace Priritia.Plugins.CommonPlugin.Exceptions
{
    /// <summary>
    /// Error reported to the host; its HResult is the HRESULT the host receives.
    /// </summary>
    public class PluginException : Exception
    {
        public PluginException(string description, int hresult, Exception inner)
            : base(description, inner)
        {
            HResult = hresult;
        }
    }
}
