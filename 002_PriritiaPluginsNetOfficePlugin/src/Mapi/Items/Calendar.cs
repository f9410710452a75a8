/*
 * Reads the calendar fields of an item through an ICalendarWrapper supplied alongside the Item. It
 * converts Outlook's busy, meeting and response enums into the platform's field enums and reads
 * two named MAPI properties through a PropertyAccessor. In extraction mode, PushInto publishes
 * these values under fixed property names, each read lazily through SafeAddProperty. COM failures
 * go to MapiExceptionHandler, which decides whether the original exception is rethrown; otherwise
 * most getters wrap it in an OutlookMapiException, while MeetingLabel and RecurrencePattern fall
 * back to a default. The parent folder is cached until its MAPI folder is disposed, and logging
 * context comes from the Item's folder and store.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NetOffice;
using OutlookApi = NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.Exception;
using Priritia.Common.Library.System.Strings;
using Priritia.Common.Logging;
using Priritia.Common.Definitions.Fields;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using Priritia.Utils.String;
using Interop.IndexingPlugins;
using System.IO;
using PeriodBusyStatus = Priritia.Common.Definitions.Fields.Fields.PeriodBusyStatus;
using MeetingStatus = Priritia.Common.Definitions.Fields.Fields.MeetingStatus;
using MeetingLabel = Priritia.Common.Definitions.Fields.Fields.MeetingLabel;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    public class Calendar
    {
        #region Constants

        /// <summary>
        /// A named-property namespace prefix: MeetingLabel and RecurrencePattern append a fixed
        /// hexadecimal suffix to it to form the names they pass to PropertyAccessor.GetProperty.
        /// </summary>
        internal const string AppointmentSchemaId = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/";

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Calendar"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="calendarWrapper">The calendar wrapper.</param>
        ///
        protected internal Calendar(Item item, ICalendarWrapper calendarWrapper)
        {
            // Both references are kept for the object's lifetime. Item supplies the session, store
            // id, folder and store used for logging, and the wrapper supplies every calendar
            // field.
            Item = item;
            CalendarWrapper = calendarWrapper;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets a value indicating the type of status's appointment
        /// </summary>
        public PeriodBusyStatus BusyStatus
        {
            get
            {
                try
                {
                    // Out-of-office and working-elsewhere both collapse to OutOfOffice, and any
                    // value not listed falls to Free; for example, olWorkingElsewhere yields
                    // OutOfOffice.
                    switch (CalendarWrapper.BusyStatus)
                    {
                        case OlBusyStatus.olBusy:
                            return PeriodBusyStatus.Busy;
                        case OlBusyStatus.olFree:
                            return PeriodBusyStatus.Free;
                        case OlBusyStatus.olOutOfOffice:
                        case OlBusyStatus.olWorkingElsewhere:
                            return PeriodBusyStatus.OutOfOffice;
                        case OlBusyStatus.olTentative:
                            return PeriodBusyStatus.Tentative;
                        default:
                            return PeriodBusyStatus.Free;
                    }
                }
                catch (COMException e)
                {
                    // When the handler returns true, the original COMException is rethrown with
                    // its stack. Otherwise it is wrapped in an OutlookMapiException described with
                    // this item's logging properties.
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating the type of status's meeting or actions accepted by the user
        /// </summary>
        public MeetingStatus StatusMask
        {
            get
            {
                try
                {
                    // The meeting status sets a baseline, and the response status may then
                    // override it. Only olMeetingCanceled returns at once, so a cancelled meeting
                    // ignores its response.
                    MeetingStatus status;

                    // meeting status
                    switch (CalendarWrapper.MeetingStatus)
                    {
                        case OlMeetingStatus.olMeetingCanceled:
                            // meeting canceled, stop here
                            return MeetingStatus.Cancelled;
                        case OlMeetingStatus.olMeetingReceived:
                        case OlMeetingStatus.olMeetingReceivedAndCanceled:
                            // received, no status
                            status = MeetingStatus.NoStatus;
                            break;
                        default:
                            // meeting
                            status = MeetingStatus.Organized;
                            break;
                    }

                    // response from invitation
                    switch (CalendarWrapper.ResponseStatus)
                    {
                        // Only these four responses replace the baseline; any other response keeps
                        // it. For example, olMeetingReceived with olResponseAccepted gives
                        // Accepted, while olMeeting with an unlisted response stays Organized.
                        case OlResponseStatus.olResponseOrganized:
                            status = MeetingStatus.Organized;
                            break;
                        case OlResponseStatus.olResponseAccepted:
                            status = MeetingStatus.Accepted;
                            break;
                        case OlResponseStatus.olResponseDeclined:
                            status = MeetingStatus.Declined;
                            break;
                        case OlResponseStatus.olResponseTentative:
                            status = MeetingStatus.Tentative;
                            break;
                    }

                    return status;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public string Organizer
        {
            get
            {

                try
                {
                    return CalendarWrapper.Organizer;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public MeetingLabel MeetingLabel
        {
            get
            {
                // Declared outside the try so that the finally block can dispose the accessor
                // whether the read succeeds, returns a default or throws.
                OutlookApi.PropertyAccessor pa = null;
                try
                {
                    pa = CalendarWrapper.PropertyAccessor;
                    // The property name is the namespace prefix plus a fixed suffix, and a null
                    // result is treated as an absent property.
                    object ob = pa.GetProperty(AppointmentSchemaId + "82140003");
                    // A missing value maps to MeetingLabel.None; the value is cast straight to int, so a
                    // non-integer property would throw an InvalidCastException rather than a
                    // COMException.
                    return ob != null ? (MeetingLabel)(int)ob : MeetingLabel.None;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    // A COM failure the handler does not claim is treated as a missing label
                    // rather than being wrapped and thrown like the other getters.
                    return MeetingLabel.None;
                }
                finally
                {
                    if (pa != null)
                        pa.Dispose();
                }
            }
        }

        public string RecurrencePattern
        {
            get
            {
                OutlookApi.PropertyAccessor pa = null;
                try
                {
                    pa = CalendarWrapper.PropertyAccessor;
                    object ob = pa.GetProperty(AppointmentSchemaId + "8232001F");
                    // A missing property yields an empty string. The cast assumes a string value,
                    // so any other type throws an InvalidCastException, which the COMException
                    // handler below does not catch.
                    return ob != null ? (string)ob : string.Empty;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    return string.Empty;
                }
                finally
                {
                     if (pa != null)
                        pa.Dispose();
                }
            }
        }

        #endregion Properties

        #region Parent

        /// <summary>
        /// Gets the parent folder.
        /// </summary>
        /// <value>The parent folder.</value>
        public virtual Folder ParentFolder
        {
            get
            {
                // The cached folder is reused until its MAPI folder reports being disposed; after
                // that the wrapper's Parent is fetched again.
                if (ParentFolderCache != null && !ParentFolderCache.MapiFolder.IsDisposed)
                {
                    return ParentFolderCache;
                }

                try
                {
                    // A parent that is not a MAPI folder is disposed, and null is returned without
                    // caching, so later calls query again.
                    var parent = CalendarWrapper.Parent as COMObject;
                    var parentFolder = parent as OutlookApi.MAPIFolder;
                    
                    if (parentFolder == null)
                    {
                        if (parent != null)
                            parent.Dispose();

                        return null;                        
                    }

                    // The new Folder takes its session and store id from Item, not from the
                    // wrapper.
                    ParentFolderCache = new Folder(parentFolder, Item.Session, Item.StoreId);
                    return ParentFolderCache;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        /// <summary>
        /// Protected, so subclasses can read and set the same cache.
        /// </summary>
        protected Folder ParentFolderCache { get; set; }

        #endregion Parent

        #region Display

        /// <summary>
        /// Gets the appointment location
        /// </summary>
        public virtual string MeetingLocation
        {

            get
            {
                try
                {
                    return CalendarWrapper.Location;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public IList<string> Attendees
        {
            get
            {
                try
                {
                    // Null or empty text returns a fresh empty list. Otherwise RequiredAttendees
                    // is read from the wrapper a second time and split, with empty entries
                    // dropped.
                    if (string.IsNullOrEmpty(CalendarWrapper.RequiredAttendees))
                    {
                        return new List<string>();
                    }
                    return CalendarWrapper.RequiredAttendees.Split(StringSplitOptions.RemoveEmptyEntries);
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public IList<string> OptionalAttendees
        {
            get
            {
                try
                {
                    // Same handling as Attendees, applied to the optional attendee text.
                    if (string.IsNullOrEmpty(CalendarWrapper.OptionalAttendees))
                    {
                        return new List<string>();
                    }
                    return CalendarWrapper.OptionalAttendees.Split(StringSplitOptions.RemoveEmptyEntries);
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public IList<string> AllAttendees
        {
            get
            {
                // Required attendees come first, then optional ones. Duplicates are kept, and
                // exceptions from either getter reach the caller unchanged.
                var attendees = new List<string>();
                attendees.AddRange(Attendees);
                attendees.AddRange(OptionalAttendees);
                return attendees;
            }
        }

        public string Resource
        {
            get
            {
                try
                {
                    return CalendarWrapper.Resources;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }
        #endregion Display

        #region Logging

        /// <summary>
        /// Gets the logging properties.
        /// </summary>
        /// <value>The logging properties.</value>
        public LoggingProperties LoggingProperties
        {
            get
            {
                // A COMException from either lookup, or an OutlookMapiException from the folder
                // lookup, only leaves that source's entries out instead of failing the getter.
                LoggingProperties properties = new LoggingProperties();
                Folder folder = null;
                Store store = null;

                try
                {
                    folder = Item.ParentFolder;
                }
                catch (COMException) { }
                catch (OutlookMapiException) { }

                try
                {
                    store = Item.Store;
                }
                catch (COMException) { }

                if (folder != null)
                {
                    properties.Add(folder.LoggingProperties);
                }

                if (store != null)
                {
                    properties.Add(store.LoggingProperties);
                }

                // The count is checked before Type is added, so Item=Unknown marks the case where
                // neither folder nor store contributed entries. Type, holding the runtime class
                // name, is then added in every case.
                if (properties.Count == 0)
                {
                    properties.Add("Item", "Unknown");
                }

                properties.Add("Type", GetType().Name);
                return properties;
            }
        }

        #endregion Logging

        #region IDocumentBase Members

        public void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            try
            {
                // Source mode adds nothing here. In extraction mode, enums are published as ints,
                // the organizer doubles as from and the combined attendee list as to, and each
                // value is read only when SafeAddProperty calls its lambda.
                if (extractionElseSource)
                { // Extraction
                    outputProperties.SafeAddProperty("periodbusystatus", () => (int)BusyStatus, () => LoggingProperties);
                    outputProperties.SafeAddProperty("meetinglabel", () => (int)MeetingLabel, () => LoggingProperties);
                    outputProperties.SafeAddProperty("meetingstatus", () => (int)StatusMask, () => LoggingProperties);
                    outputProperties.SafeAddProperty("meetinglocation", () => MeetingLocation, () => LoggingProperties);
                    outputProperties.SafeAddProperty("meetingorganizer", () => Organizer, () => LoggingProperties);
                    outputProperties.SafeAddProperty("meetingattendee", () => Attendees, () => LoggingProperties);
                    outputProperties.SafeAddProperty("meetingoptionalattendee", () => OptionalAttendees, () => LoggingProperties);
                    outputProperties.SafeAddProperty("meetingresource", () => Resource, () => LoggingProperties);
                    outputProperties.SafeAddProperty("from", () => Organizer, () => LoggingProperties);
                    outputProperties.SafeAddProperty("to", () => AllAttendees, () => LoggingProperties);
                }
            }
            catch (COMException e)
            {
                // Reached only by a COMException that escapes SafeAddProperty itself. Unless the
                // handler asks for a rethrow, it is logged as an error, and properties already
                // added stay in the list.
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }
                e.Handle(Logger.Level.Error, "Failed to add some properties.", LoggingProperties);
            }
        }

        public void PushInto(Stream outputContentStream, DocumentContentType outputType)
        {
        }

        #endregion

        #region ICalendarWrapper
        /// <summary>
        /// Only the calendar fields are declared here; Parent and PropertyAccessor, used above,
        /// come from Item.IItemWrapper.
        /// </summary>
        public interface ICalendarWrapper : Item.IItemWrapper
        {
            OlBusyStatus BusyStatus { get; }
            OlMeetingStatus MeetingStatus { get; }
            OlResponseStatus ResponseStatus { get; }

            String Organizer { get; }
            String RequiredAttendees { get; }
            String OptionalAttendees { get; }
            String Resources { get; }
            String Location { get; }
        }
        /// <summary>
        /// Set once by the constructor; every calendar getter reads through it.
        /// </summary>
        private ICalendarWrapper CalendarWrapper { get; set; }
        
        /// <summary>
        /// Provides the session and store id for the parent folder, and the folder and store behind
        /// LoggingProperties.
        /// </summary>
        private Item Item { get; set; }
        #endregion

    }
}
