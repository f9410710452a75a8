using System;
using System.Runtime.InteropServices;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed
{
    /// <summary>
    /// Native OBJECT_NOTIFICATION. Size is at least that of TABLE_NOTIFICATION, the largest member
    /// of the native NOTIFICATION union on 32-bit, so that Notification steps like the native array
    /// on both platforms.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 56)]
    public struct ObjectNotification
    {
        public uint EntryIdBytesCount;
        public IntPtr EntryId;
        public ObjectType ObjectType;
        public uint ParentIdBytesCount;
        public IntPtr ParentId;
        public uint OldIdBytesCount;
        public IntPtr OldId;
        public uint OldParentIdBytesCount;
        public IntPtr OldParentId;
        public IntPtr PropTagArray;

        /// <summary>
        /// True for the events that carry an OBJECT_NOTIFICATION.
        /// </summary>
        public static bool IsForEventType(NotificationEventType eventType)
        {
            const NotificationEventType objectEvents = NotificationEventType.FnevObjectCreated | NotificationEventType.FnevObjectDeleted
                | NotificationEventType.FnevObjectModified | NotificationEventType.FnevObjectMoved | NotificationEventType.FnevObjectCopied;
            return (eventType & objectEvents) != 0;
        }
    }
}
