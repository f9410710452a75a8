using Priritia.Plugins.CommonPlugin.Exceptions;

namespace Priritia.Plugins.NetOfficePlugin.Types.Exceptions
{
    /// <summary>
    /// Exception thrown when an operation to Outlook (via API) has been aborted by the user.
    /// </summary>
    public class OutlookAbortException : PluginAbortException, IOutlookException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="description"></param>
        /// <param name="e"></param>
        public OutlookAbortException(string description, System.Exception e = null) : base(description, e) { }
    }

    /// <summary>
    /// Exception thrown when Outlook's GAL (Global Address List) is not found.
    /// </summary>
    public class OutlookGalNotFoundException : PluginNotFoundException, IOutlookException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="description"></param>
        /// <param name="e"></param>
        public OutlookGalNotFoundException(string description, System.Exception e = null) : base(description, e) { }
    }

    /// <summary>
    /// Exception thrown when an operation to Outlook (via API) does not return any content.
    /// </summary>
    public class OutlookNoContentException : PluginNoContentException, IOutlookException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="description"></param>
        /// <param name="e"></param>
        public OutlookNoContentException(string description, System.Exception e = null) : base(description, e) { }
    }

    /// <summary>
    /// Exception thrown when an Outlook object (via API) is not found.
    /// </summary>
    public class OutlookObjectNotFoundException : PluginNotFoundException, IOutlookException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="description"></param>
        /// <param name="e"></param>
        public OutlookObjectNotFoundException(string description, System.Exception e = null) : base(description, e) { }
    }

    /// <summary>
    /// Exception thrown when an operation to Outlook (via API) cannot be performed because Outlook is offline.
    /// </summary>
    public class OutlookOfflineException : PluginOfflineException, IOutlookException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="description"></param>
        /// <param name="e"></param>
        public OutlookOfflineException(string description, System.Exception e = null) : base(description, e) { }
    }

    /// <summary>
    /// Exception thrown when an operation to Outlook (via API) has timed out.
    /// </summary>
    public class OutlookTimeoutException : PluginTimeoutException, IOutlookException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="description"></param>
        /// <param name="e"></param>
        public OutlookTimeoutException(string description, System.Exception e = null) : base(description, e) { }
    }
}
