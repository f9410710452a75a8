using System;

namespace Priritia.Plugins.CommonPlugin.Exceptions
{
    /// <summary>
    /// The operation was cancelled (E_ABORT).
    /// </summary>
    public class PluginAbortException : PluginException
    {
        public PluginAbortException(string description, Exception inner) : base(description, unchecked((int)0x80004004), inner) { }
    }

    /// <summary>
    /// The element does not exist (HRESULT of ERROR_NOT_FOUND).
    /// </summary>
    public class PluginNotFoundException : PluginException
    {
        public PluginNotFoundException(string description, Exception inner) : base(description, unchecked((int)0x80070490), inner) { }
    }

    /// <summary>
    /// The element has no content to give (HRESULT of ERROR_NO_DATA).
    /// </summary>
    public class PluginNoContentException : PluginException
    {
        public PluginNoContentException(string description, Exception inner) : base(description, unchecked((int)0x800700E8), inner) { }
    }

    /// <summary>
    /// The data store can't be reached (RPC_S_SERVER_UNAVAILABLE).
    /// </summary>
    public class PluginOfflineException : PluginException
    {
        public PluginOfflineException(string description, Exception inner) : base(description, unchecked((int)0x800706BA), inner) { }
    }

    /// <summary>
    /// The operation took too long (HRESULT of ERROR_TIMEOUT).
    /// </summary>
    public class PluginTimeoutException : PluginException
    {
        public PluginTimeoutException(string description, Exception inner) : base(description, unchecked((int)0x800705B4), inner) { }
    }

    /// <summary>
    /// An argument is invalid (E_INVALIDARG); the message names the parameter.
    /// </summary>
    public class PluginInvalidArgumentException : PluginException
    {
        public PluginInvalidArgumentException(string paramName) : this(paramName, null) { }

        public PluginInvalidArgumentException(string paramName, Exception inner)
            : base("Invalid argument: " + paramName + ".", unchecked((int)0x80070057), inner) { }
    }
}
