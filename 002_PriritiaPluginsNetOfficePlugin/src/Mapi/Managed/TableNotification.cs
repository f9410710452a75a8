using System;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Native TABLE_NOTIFICATION: the table event, its status, the index and prior row properties
    /// and the changed row (SRow: pad, value count, values).
    /// </summary>
    public struct TableNotification
    {
        public TableType TableEvent;
        public int HResult;
        internal SPropValue PropIndex;
        internal SPropValue PropPrior;
        public uint RowAdrEntryPad;
        public uint RowValuesCount;
        public IntPtr RowProps;

        /// <summary>
        /// True for the event that carries a TABLE_NOTIFICATION.
        /// </summary>
        public static bool IsForEventType(NotificationEventType eventType)
        {
            return eventType == NotificationEventType.FnevTableModified;
        }
    }
}
