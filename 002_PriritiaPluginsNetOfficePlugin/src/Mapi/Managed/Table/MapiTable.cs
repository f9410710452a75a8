using System;
using System.Runtime.InteropServices;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Notifiers;
using Priritia.Utils.ShellContextMenu.Interop;
using static Priritia.Common.Library.Exception.ExceptionExtension;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Table
{
    /// <summary>
    /// The MapiTable class is used to manage the columns, rows and bookmarks of a MAPI table.
    /// </summary>
    public class MapiTable : MapiInterface
    {
        /// <summary>
        /// The parent of this table.
        /// </summary>
        private readonly IMapiTableParent m_parent;

        /// <summary>
        /// Reference on the session of this table.
        /// </summary>
        private readonly MapiSession m_mapiSession;

        /// <summary>
        /// MapiTable constructor
        /// </summary>
        /// <param name="parent">MapiTable parent</param>
        /// <param name="mapiTable">MAPI table to encapsulate</param>
        /// <param name="mapiSession">Session of this table</param>
        public MapiTable(IMapiTableParent parent, IMapiTable mapiTable, MapiSession mapiSession) : base(mapiTable)
        {
            m_parent = parent;
            m_mapiSession = mapiSession;
        }

        /// <summary>
        /// Get a ref on the MAPI table instance (IMapiTable)
        /// </summary>
        private IMapiTable MapiTableInstance => MapiInstance as IMapiTable;

        /// <summary>
        /// Defines the set of columns that subsequent method calls manipulate in the calling table.
        /// </summary>
        /// <param name="propTags">Array of property tag</param>
        /// <returns>True if the call is successful, false otherwise</returns>
        public bool SetColumns(PropTags[] propTags)
        {
            // No flags are passed, so MAPI applies its default behaviour for the column change.
            const uint flags = 0;

            var tagsCount = propTags.Length;
            // MAPI expects a counted tag array: the count comes first, then the tags. For example,
            // 3 tags give a 4-element array {3, t0, t1, t2}.
            var prop = new uint[tagsCount + 1];

            prop[0] = (uint) tagsCount;

            // Copy all tags
            for (var i = 0; i < tagsCount; ++i)
                prop[i + 1] = (uint) propTags[i];

            var res = MapiTableInstance.SetColumns(prop, flags);

            return res == HResult.Ok;
        }

        /// <summary>
        /// Obtains a requested number of rows from the table.
        /// The operation retrieves specific rows and table columns in succession, from the table's current row position.
        /// </summary>
        /// <param name="lRowCount">The maximum number of rows to retrieve</param>
        /// <param name="sRows">The requested table rows</param>
        /// <returns>True if the call is successful, false otherwise</returns>
        public bool QueryRows(int lRowCount, out SRow[] sRows)
        {
            const uint flags = 0;

            var hr = MapiTableInstance.QueryRows(lRowCount, flags, out var lpRows);

            if (hr != HResult.Ok)
            {
                // On failure the buffer is released too, and sRows is set to an empty array so
                // callers never receive null.
                m_mapiSession.Library.MAPIFreeBuffer(lpRows);
                sRows = new SRow[0];
                return false;
            }

            // Read row(s) count
            var rows = (uint) Marshal.ReadInt32(lpRows);

            // The array is sized before the zero check, so an empty table yields an empty array
            // and a false return.
            sRows = new SRow[rows];

            if (rows < 1)
            {
                m_mapiSession.Library.MAPIFreeBuffer(lpRows);
                return false;
            }

            var ptrSize = IntPtr.Size;
            var intSize = Marshal.SizeOf(typeof(int));
            // Each native row is a padding ULONG, a value count and a pointer to the values. That
            // is 4+4+4 = 12 bytes on 32-bit and 4+4+8 = 16 bytes on 64-bit.
            var srowSize = intSize * 2 + ptrSize;

            // The row array is assumed to start right after the 32-bit count. The offsets below
            // use ptrSize to land on the native fields.
            var lpRow = lpRows + intSize;

            for (var i = 0; i < rows; i++)
            {
                var lpSRow = lpRow + i * srowSize;
                // Adding ptrSize reaches the value count on both platforms. On 32-bit it is 4+4 =
                // offset 8. On 64-bit the rows are aligned to 8, so the count sits at 8+4 = 12,
                // which is also 4+8.
                var lpPropertyValueCount = lpSRow + ptrSize;
                var propertyValueCount = (uint) Marshal.ReadInt32(lpPropertyValueCount);
                // The values pointer follows the count. That is offset 12 on 32-bit and offset 16
                // on 64-bit.
                var lpProperties = Marshal.ReadIntPtr(lpSRow + ptrSize + intSize);

                var propertyValues = new IPropValue[propertyValueCount];
                for (var j = 0; j < propertyValueCount; j++)
                {
                    // Values are read at the stride of the marshalled SPropValue size. This stays
                    // correct only while that managed layout matches the native one.
                    var tmpprop = (SPropValue) Marshal.PtrToStructure(lpProperties + j * Marshal.SizeOf(typeof(SPropValue)), typeof(SPropValue));
                    propertyValues[j] = new MapiProp(tmpprop);
                }

                // All property values are copied into managed objects here, before the buffer is
                // freed below.
                sRows[i].PropVals = propertyValues;
            }

            // Deallocates memory for a entry list returned by QueryRows() free all associated memory blocks.
            m_mapiSession.Library.MAPIFreeBuffer(lpRows);

            return true;
        }

        /// <summary>
        /// Moves the cursor an arbitrary number of rows from either its current position, the beginning, or the end of the table.
        /// </summary>
        /// <param name="bookMark">Position in the table to use as the starting point for the seek</param>
        /// <param name="rowCount">Number of rows for this operation</param>
        /// <returns>True if the call is successful, false otherwise</returns>
        public bool SeekRow(BookMark bookMark, int rowCount)
        {
            // Ignored
            var hr = MapiTableInstance.SeekRow((int) bookMark, rowCount, out _);

            return hr == HResult.Ok;
        }

        #region Interface

        /// <summary>
        /// Registers an advise sink object to receive notifications about changes to the table.
        /// </summary>
        /// <param name="eventMask">Bitmask of type NotificationEventType direct the advise</param>
        /// <param name="ptrAdviseSink">Pointer to the caller's notification sink object</param>
        /// <param name="connectionIdentifier">Pointer to a ULONG connection number</param>
        /// <returns>The operation status</returns>
        internal override HResult Advise(uint eventMask, MapiAdviseSink ptrAdviseSink, out uint connectionIdentifier) => MapiTableInstance.Advise(eventMask, ptrAdviseSink, out connectionIdentifier);

        /// <summary>
        /// Requests a termination to an advisory connection.
        /// </summary>
        /// <param name="connectionIdentifier">The connection ID number obtained from advise</param>
        internal override void Unadvise(uint connectionIdentifier) => MapiTableInstance.Unadvise(connectionIdentifier);

        /// <summary>
        /// Called when a notification event is triggered.
        /// </summary>
        /// <param name="notifyCount">Number of objects in notify list</param>
        /// <param name="notifications">Pointer to notify list - array of Notification structures</param>
        internal override void OnNotifyCallback(uint notifyCount, IntPtr notifications)
        {
            // The post-decrement runs the loop exactly notifyCount times. A count of zero does
            // nothing.
            while (notifyCount-- > 0)
            {
                var not = (Notification) TryMarshalPtrToStructure(notifications, typeof(Notification));
                NotificationEventType eventType = not.NotificationHeader.ulEventType;

                if (TableNotification.IsForEventType(eventType))
                {
                    // The table-specific data follows the common header, so it is read at the
                    // header's size.
                    var pNotification = notifications + Marshal.SizeOf(typeof(NotificationHeader));
                    var tableNotification = (TableNotification) TryMarshalPtrToStructure(pNotification, typeof(TableNotification));
                    InternalOnNotifyCallback(eventType, tableNotification);
                }

                // Every entry is stepped over by the full Notification size, whatever its type.
                // This is how entries that are not table events get skipped.
                notifications = notifications + Marshal.SizeOf(typeof(Notification));
            }
        }

        #endregion

        #region Private implementation

        /// <summary>
        /// Performs the processing of the event
        /// </summary>
        /// <param name="eventType">Notification event</param>
        /// <param name="notification">Event data</param>
        private void InternalOnNotifyCallback(NotificationEventType eventType, object notification)
        {
            TableNotification not;

            try
            {
                // Anything that is not a TableNotification is dropped silently.
                not = (TableNotification) notification;
            }
            catch (InvalidCastException)
            {
                return;
            }

            try
            {
                // Only created, deleted and modified events reach the parent. Other table events
                // are ignored.
                switch (not.TableEvent)
                {
                    case TableType.RowAdded:
                    case TableType.RowDeleted:
                    case TableType.RowModified:
                        var args = new OnTableArgs(not);
                        m_parent.OnTableModified(args);
                        break;
                }
            }
            catch (Exception ex)
            {
                ex.Handle(Priritia.Common.Logging.Logger.Level.Error, "MapiTable: Error processing object notification.");
            }
        }

        #endregion
    }

    /// <summary>
    /// TableChanged notification arguments.
    /// </summary>
    public class OnTableArgs
    {
        /// <summary>
        /// No data from the notification is kept, so handlers learn only that the table changed.
        /// </summary>
        public OnTableArgs(TableNotification notification)
        {
        }
    }
}
