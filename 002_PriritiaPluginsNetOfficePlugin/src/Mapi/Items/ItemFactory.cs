using System;
using System.Linq;
using System.Runtime.InteropServices;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using NetOffice;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    internal static class ItemFactory
    {
        /// <summary>
        /// Returns an item for the specified URI.
        /// </summary>
        /// 
        /// <param name="itemUri"></param>
        /// <param name="session"></param>
        /// 
        /// <returns></returns>
        internal static Item GetItem(ItemUri itemUri, Session session)
        {
            // Get the NetOffice item object.
            COMObject netOfficeItem;
            try
            {
                // Only a COMObject result is kept; any other result becomes null and is then
                // reported as not found.
                netOfficeItem = GetOutlookBaseItem(itemUri.ItemId.ToString(), itemUri.StoreId, session) as COMObject;
            }
            catch (COMException e)
            {
                // Errors the handler does not rethrow end as a null result rather than an
                // exception, so callers must check for null as well as catch.
                if (MapiExceptionHandler.Handle(e))
                {
                    throw;
                }

                return null;
            }

            if (netOfficeItem == null)
            {
                throw new OutlookObjectNotFoundException("Item not found for URI.").Describe(itemUri.LoggingProperties); // Don't log here.
            }

            // Create our Item from the NetOffice item.
            Item result;
            try
            {
                // Don't use a using block since the NetOffice objects will be used even after the method returns, using dispose
                // here would release the COM object too early, causing an exception to be thrown (null reference).
                result = GetItemFromNetOfficeItem(netOfficeItem, session, itemUri.StoreId);
            }
            catch (Exception)
            {
                // On failure the COM object is released before rethrowing. On success the returned
                // Item owns it and must keep it alive.
                netOfficeItem.Dispose();
                throw;
            }

            return result;
        }

        /// <summary>
        /// Gets the specified Shared Item.
        /// Throws an ArgumentException if the path does not exist or if the item is not supported.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        internal static Item GetItem(string filePath, Session session)
        {
            // Get the NetOffice item object.
            COMObject netOfficeItem;
            try
            {
                netOfficeItem = session.OpenSharedItem(filePath) as COMObject;
            }
            catch (COMException e)
            {
                // Same contract as the URI overload, except that the handled error is logged as a
                // caution before null is returned.
                if (MapiExceptionHandler.Handle(e))
                {
                    throw;
                }

                e.Describe("Could not open shared item.", "FilePath", filePath).Handle(Logger.Level.Caution);
                return null;
            }

            if (netOfficeItem == null)
            {
                throw new OutlookObjectNotFoundException("Shared item could not be opened.").Describe("FilePath", filePath); // Don't log here.
            }

            // Create our Item from the NetOffice item.
            try
            {
                // Don't use a using block since the NetOffice objects will be used even after the method returns, using dispose
                // here would release the COM object too early, causing an exception to be thrown (null reference).
                return GetItemFromNetOfficeItem(netOfficeItem, session);
            }
            catch (Exception)
            {
                netOfficeItem.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Returns true if the NetOffice item has a corresponding Priritia Item type.
        /// </summary>
        /// 
        /// <param name="item"></param>
        /// 
        /// <returns></returns>
        internal static bool IsNetOfficeItemSupported(object item)
        {
            // Must list the same types as GetItemFromNetOfficeItem. An appointment accepted here
            // can still be rejected there because of its recurrence state.
            return item is MailItem || item is MeetingItem || item is AppointmentItem || item is ContactItem || item is TaskItem || item is TaskRequestItem || item is NoteItem || item is PostItem;
        }

        /// <summary>
        /// Get the item corresponding to the specified NetOffice item.
        /// </summary>
        /// 
        /// <param name="item"></param>
        /// <param name="session"></param>
        /// <param name="storeId"></param>
        /// 
        /// <returns></returns>
        internal static Item GetItemFromNetOfficeItem(object item, Session session, StoreId storeId = null)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (item as COMObject == null)
            {
                throw new ArgumentException("Argument is not a ComObject.", "item");
            }

            COMObject netOfficeItem = (COMObject)item;

            // The first matching type check decides the wrapper class, so the order of these
            // checks matters.
            if (netOfficeItem is MailItem)
            {
                return new Mail(netOfficeItem, session, storeId);
            }
            else if (netOfficeItem is MeetingItem)
            {
                return new Meeting(netOfficeItem, session, storeId);
            }
            else if (netOfficeItem is AppointmentItem)
            {
                AppointmentItem appItem = netOfficeItem as AppointmentItem;
                OlRecurrenceState recurrenceState;

                // Only masters of recurring series and non-recurring appointments get a wrapper;
                // any other recurrence state throws OutlookInvalidTypeException.
                try
                {
                    recurrenceState = appItem.RecurrenceState;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e))
                    {
                        throw;
                    }

                    // A temporary Appointment is built only to obtain logging properties for the
                    // error.
                    throw new OutlookMapiException(e).Describe(new Appointment(appItem, session, storeId).LoggingProperties); // Don't log here.
                }

                switch (recurrenceState)
                {
                    case OlRecurrenceState.olApptMaster:
                        return new AppointmentMaster(appItem, session, storeId);

                    case OlRecurrenceState.olApptNotRecurring:
                        return new Appointment(appItem, session, storeId);

                    default:
                        throw new OutlookInvalidTypeException("Appointment item has unknown RecurrenceState.").Describe("EntryId", appItem.EntryID).Describe("RecurrenceState", (int)recurrenceState);
                }
            }
            else if (netOfficeItem is ContactItem)
            {
                return new Contact(netOfficeItem, session, storeId);
            }
            else if (netOfficeItem is TaskItem)
            {
                return new Task(netOfficeItem, session, storeId);
            }
            else if (netOfficeItem is TaskRequestItem)
            {
                return new TaskRequest(netOfficeItem, session, storeId);
            }
            else if (netOfficeItem is NoteItem)
            {
                return new Note(netOfficeItem, session, storeId);
            }
            else if (netOfficeItem is PostItem)
            {
                return new Post(netOfficeItem, session, storeId);
            }
            else
            {
                throw new NotSupportedException("Unknown NetOffice type.").Describe("Type", item.GetType());
            }
        }

        #region Helpers

        private static object GetOutlookBaseItem(string entryId, StoreId storeId, Session session)
        {
            // An item the 1 parameter lookup does not find fails with a COM error, not null.
            object item = null;
            try
            {
                item = session.OutlookNamespace.GetItemFromID(entryId); // Try with 1 parameter first (working on 2007)
            }
            catch (COMException e)
            {
                // A handled error leaves item null, so the two-parameter lookup below is tried.
                // Errors from that second lookup are not caught here and reach GetItem.
                if (MapiExceptionHandler.Handle(e))
                {
                    throw;
                }
            }

            return item ?? session.OutlookNamespace.GetItemFromID(entryId, storeId.ToString()); // Try with 2 parameters (working on 2010)
        }

        #endregion
    }
}
