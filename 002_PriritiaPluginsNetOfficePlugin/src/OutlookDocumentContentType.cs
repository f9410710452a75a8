using System;

namespace Priritia.Plugins.NetOfficePlugin
{
    /// <summary>
    /// Tests on Outlook message classes, which form a dot-separated hierarchy compared without
    /// case.
    /// </summary>
    public static class OutlookDocumentContentType
    {
        /// <summary>
        /// True when messageClass is baseClass or one of its sub-classes, e.g.
        /// "IPM.Schedule.Meeting.Request" is part of "IPM.Schedule.Meeting".
        /// </summary>
        public static bool IsPartOf(string messageClass, string baseClass)
        {
            return messageClass != null && (messageClass.Equals(baseClass, StringComparison.OrdinalIgnoreCase)
                                            || messageClass.StartsWith(baseClass + ".", StringComparison.OrdinalIgnoreCase));
        }
    }
}
