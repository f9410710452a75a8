/*
 * Wraps a MAPI message store and turns its native object notifications into folder and message
 * callbacks on a parent. The base MapiInterface registers the advise sink through Advise and
 * Unadvise and hands each batch to OnNotifyCallback, which walks the native Notification array and
 * passes object events to InternalOnNotifyCallback. That method routes folder and message objects
 * to separate processors, which build argument objects from the store id and the notification, log
 * them, and call the parent. A move becomes two calls, deleted at the old location followed by
 * modified at the new one.
 */
using System;
using System.Runtime.InteropServices;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Notifiers;
using Priritia.Utils.ShellContextMenu.Interop;
using static Priritia.Common.Library.Exception.ExceptionExtension;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Store
{
    public class MsgStore : MapiInterface
    {
        private static readonly Logger Log = LoggingFactory.GetLogger();

        /// <summary>
        /// The parent of this message store.
        /// </summary>
        private readonly IMsgStoreParent m_parent;

        /// <summary>
        /// Id of the message store.
        /// </summary>
        private readonly EntryId m_id;

        /// <summary>
        /// Connection to Outlook.
        /// </summary>
        public MapiSession Session { get; private set; }

        /// <summary>
        /// Message store.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The store object goes to the base class as MapiInstance, and the MapiStore property
        /// casts it back to IMsgStore for Advise and Unadvise.
        /// </summary>
        public MsgStore(IMsgStoreParent parent, MapiSession session, IMsgStore msgStore, EntryId entryId, string name) : base(msgStore)
        {
            m_parent = parent;
            Session = session;
            m_id = entryId;
            Name = name;
        }

        /// <summary>
        /// Get a ref on the EntryId instance (EntryId).
        /// </summary>
        public EntryId StoreId => m_id;

        /// <summary>
        /// Get a ref on the MapiStore instance (IMsgStore).
        /// </summary>
        private IMsgStore MapiStore => MapiInstance as IMsgStore;

        #region Interface

        /// <summary>
        /// Registers an advise sink object to receive notifications about a specified message store.
        /// </summary>
        /// <param name="eventMask">Bitmask of NotificationEventType event types about which the client is to be notified</param>
        /// <param name="ptrAdviseSink">Pointer to caller's notification sink object.</param>
        /// <param name="connectionIdentifier">Pointer to a ULONG connection number.</param>
        /// <returns>The operation status</returns>
        internal override HResult Advise(uint eventMask, MapiAdviseSink ptrAdviseSink, out uint connectionIdentifier) => MapiStore.Advise(0, IntPtr.Zero, eventMask, ptrAdviseSink, out connectionIdentifier);

        /// <summary>
        /// Requests a termination to an advisory connection.
        /// </summary>
        /// <param name="connectionIdentifier">The connection ID number obtained from advise</param>
        internal override void Unadvise(uint connectionIdentifier) => MapiStore.Unadvise(connectionIdentifier);

        /// <summary>
        /// Called when a notification event is triggered.
        /// </summary>
        /// <param name="notifyCount">Number of objects in notify list</param>
        /// <param name="notifications">Pointer to notify list - array of Notification structures</param>
        internal override void OnNotifyCallback(uint notifyCount, IntPtr notifications)
        {
            // The post-decrement test runs the body exactly notifyCount times; for a count of 3
            // the checks see 3, 2 and 1, and a count of 0 runs nothing.
            while (notifyCount-- > 0)
            {
                // Only the header of this read is used, to learn the event type before the payload
                // is decoded as a specific structure.
                var not = (Notification) TryMarshalPtrToStructure(notifications, typeof(Notification));
                NotificationEventType eventType = not.NotificationHeader.ulEventType;

                if (ObjectNotification.IsForEventType(eventType))
                {
                    // The object payload starts right after the header, so its address is the
                    // element start plus the header size.
                    var pNotification = notifications + Marshal.SizeOf(typeof(NotificationHeader));
                    var objNot = (ObjectNotification) TryMarshalPtrToStructure(pNotification, typeof(ObjectNotification));
                    InternalOnNotifyCallback(eventType, objNot);
                }

                // The pointer advances by the full Notification size for every element, handled or
                // not, so the next element is read at its own start; this stride must match the
                // native element size.
                notifications = notifications + Marshal.SizeOf(typeof(Notification));
            }
        }

        #endregion

        #region Private implementation

        /// <summary>
        /// Performs the processing of the event.
        /// </summary>
        /// <param name="eventType">Notification event</param>
        /// <param name="notification">Event data</param>
        private void InternalOnNotifyCallback(NotificationEventType eventType, object notification)
        {
            // The notification arrives typed as object, so a value of another type ends processing
            // quietly instead of throwing.
            ObjectNotification not;
            try
            {
                not = (ObjectNotification) notification;
            }
            catch
            (InvalidCastException)
            {
                return;
            }

            // Any exception from building the arguments or from the parent's callback is logged at
            // Error level here and is not propagated back into the native notification call.
            try
            {
                // Only folder and message objects are dispatched; notifications for any other
                // object type are ignored.
                switch (not.ObjectType)
                {
                    case ObjectType.MapiFolder:
                        ProcessFolderNotification(eventType, not);
                        break;
                    case ObjectType.MapiMessage:
                        ProcessMessageNotification(eventType, not);
                        break;
                }
            }
            catch (Exception ex)
            {
                ex.Handle(Priritia.Common.Logging.Logger.Level.Error, "MsgStore: Error processing object notification.");
            }
        }

        private void ProcessFolderNotification(NotificationEventType eventType, ObjectNotification notification)
        {
            // Without a parent there is nobody to notify, so folder events are dropped.
            if (m_parent == null)
            {
                return;
            }

            OnFolderModifiedArgs args;
            switch (eventType)
            {
                case NotificationEventType.FnevObjectModified:
                    // A folder change whose notification has no parent id bytes is dropped, here
                    // and in the deleted, created and copied cases.
                    if (notification.ParentIdBytesCount > 0)
                    {
                        args = new OnFolderModifiedArgs(StoreId, notification, false);
                        Log.DebugFormat("fnevObjectModified FolderUri: {0}", args.FolderUri);
                        m_parent.OnFolderModified(args);
                    }

                    break;
                case NotificationEventType.FnevObjectDeleted:
                    if (notification.ParentIdBytesCount > 0)
                    {
                        var deletedArgs = new OnFolderDeletedArgs(StoreId, notification, false);
                        Log.DebugFormat("fnevObjectDeleted FolderUri: {0}", deletedArgs.FolderUri);
                        m_parent.OnFolderDeleted(deletedArgs);
                    }

                    break;
                case NotificationEventType.FnevObjectMoved:
                    // A move is checked against the old parent id instead, since the old location
                    // is reported as a deletion.
                    if (notification.OldParentIdBytesCount > 0)
                    {
                        // Arguments for the old location are built with the flag set to true,
                        // those for the new location with false; the deletion is sent before the
                        // modification.
                        var movedFromArgs = new OnFolderDeletedArgs(StoreId, notification, true);
                        Log.DebugFormat("FnevObjectMoved Deleted FolderUri: {0}", movedFromArgs.FolderUri);
                        m_parent.OnFolderDeleted(movedFromArgs);

                        var movedToArgs = new OnFolderModifiedArgs(StoreId, notification, false);
                        Log.DebugFormat("FnevObjectMoved Added FolderUri: {0}", movedToArgs.FolderUri);
                        m_parent.OnFolderModified(movedToArgs);
                    }

                    break;
                // Creation and copy are both reported to the parent as a folder modification.
                case NotificationEventType.FnevObjectCreated:
                case NotificationEventType.FnevObjectCopied:
                    if (notification.ParentIdBytesCount > 0)
                    {
                        args = new OnFolderModifiedArgs(StoreId, notification, false);
                        Log.DebugFormat("fnevObjectCopied/fnevObjectCreated FolderUri: {0}", args.FolderUri);
                        m_parent.OnFolderModified(args);
                    }

                    break;
            }
        }

        private void ProcessMessageNotification(NotificationEventType eventType, ObjectNotification notification)
        {
            // Without a parent, message events are dropped as well.
            if (m_parent == null)
            {
                return;
            }

            switch (eventType)
            {
                // Only deletions, moves, creations, modifications and copies are handled; any
                // other event type falls through the switch unreported.
                case NotificationEventType.FnevObjectDeleted:
                    if (notification.ParentIdBytesCount > 0)
                    {
                        var args = new OnMessageDeletedEventArgs(StoreId, notification, false);
                        Log.DebugFormat("fnevObjectDeleted ItemUri: {0}", args.ItemUri);
                        m_parent.OnMessageDeleted(args);
                    }

                    break;
                case NotificationEventType.FnevObjectMoved:
                    // As with folders, a moved message needs old parent id bytes, and yields a
                    // deletion with the flag set to true followed by a modification.
                    if (notification.OldParentIdBytesCount > 0)
                    {
                        var movedFromArgs = new OnMessageDeletedEventArgs(StoreId, notification, true);
                        Log.DebugFormat("FnevObjectMoved Deleted ItemUri: {0}", movedFromArgs.ItemUri);
                        m_parent.OnMessageDeleted(movedFromArgs);

                        // The modified arguments take no flag, unlike the deleted arguments built
                        // for the old location.
                        var movedToArgs = new OnMessageModifiedArgs(StoreId, notification);
                        Log.DebugFormat("FnevObjectMoved Added ItemUri: {0}", movedToArgs.ItemUri);
                        m_parent.OnMessageModified(movedToArgs);
                    }

                    break;
                // Creation, modification and copy all reach the parent as OnMessageModified,
                // provided the notification carries parent id bytes.
                case NotificationEventType.FnevObjectCreated:
                case NotificationEventType.FnevObjectModified:
                case NotificationEventType.FnevObjectCopied:
                    if (notification.ParentIdBytesCount > 0)
                    {
                        var args = new OnMessageModifiedArgs(StoreId, notification);
                        Log.DebugFormat("fnevObjectCopied/fnevObjectCreated/fnevObjectModified ItemUri: {0}", args.ItemUri);
                        m_parent.OnMessageModified(args);
                    }

                    break;
            }
        }

        #endregion
    }
}
