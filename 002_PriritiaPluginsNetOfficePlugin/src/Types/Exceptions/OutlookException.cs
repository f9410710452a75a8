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
        public OutlookException(string description, int hr = Constants.E_FAIL, Exception e = null)
            : base(description, hr, e)
        {
        }
    }

    /// <summary>
    /// Marks the plug-in's own exceptions.
    /// </summary>
    public interface IOutlookException
    {
    }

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
