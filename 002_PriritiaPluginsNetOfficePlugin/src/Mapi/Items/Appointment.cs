using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Priritia.Common.Library;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Plugins.NetOfficePlugin.Sources;
using Priritia.Plugins.NetOfficePlugin.Types;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using NetOffice;
using NetOffice.OutlookApi;
using Interop.IndexingPlugins;
using NetOffice.OutlookApi.Enums;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    /// <summary>
    /// Mapi appointment.
    /// </summary>
    internal class Appointment : Envelope, IAppointmentSourceItem, IPeriodSourceItem, IAppointmentMeetingSourceItem
    {
        #region constructors / destructor

        /// <summary>
        /// Constructs a Mapi appointment item.
        /// </summary>
        /// <param name="item">The appointment item wrapper.</param>
        /// <param name="session">The MAPI session.</param>
        /// <param name="storeId">The store id.</param>
        protected internal Appointment(AppointmentItemWrapper item, Session session, StoreId storeId)
            : base(session, storeId)
        {
            // Item must be assigned before Period and Calendar are built, because both receive
            // this wrapper and read the appointment through it.
            Item = item;
            Period = new Period(this, Item);
            Calendar = new Calendar(this, Item);
        }


        /// <summary>
        /// Constructs a Mapi appointment item.
        /// </summary>
        /// <param name="item">The modified appointment item.</param>
        /// <param name="session">The MAPI session.</param>
        /// <param name="storeId">The store id.</param>
        protected internal Appointment(COMObject item, Session session, StoreId storeId)
            : base(session, storeId)
        {
            // This overload accepts a raw COM object and wraps it itself. The wrapper's
            // constructor casts it to COMObject, so any other object type fails there.
            Item = new AppointmentItemWrapper(item);
            Period = new Period(this, Item);
            Calendar = new Calendar(this, Item);
        }

        #endregion

        /// <summary>
        /// Returns the item display date.
        /// This may differ from the extraction date and is always in order of
        /// relevance of dates.
        /// </summary>
        public override DateTime DisplayDate
        {
            get
            {
                try
                {
                    // A Start equal to NullDateTime means the appointment has no start, so the
                    // base display date is used instead. A real start is converted from local time
                    // to UTC so it sorts with the other UTC dates.
                    return Item.Start != NullDateTime ? Item.Start.ToUniversalTime() : base.DisplayDate;
                }
                catch (COMException e)
                {
                    // When the handler asks for a rethrow, the original COMException propagates
                    // unchanged. Otherwise it is wrapped so callers see a described plugin
                    // exception.
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

         /// <summary>
        /// Returns the item submit date.
        /// </summary>
        public override DateTime SubmitDate
        {
            get
            {
                // Appointments are never submitted, so MinValue marks the submit date as absent.
                return DateTime.MinValue;
            }
        }


        /// <summary>
        /// Returns the item delivery date.
        /// The meeting start date appears to be different from actual delivery date.
        /// </summary>
        public override DateTime DeliveryDate
        {
            get
            {
                try
                {
                    // MinValue is returned on purpose: the meeting start is not the delivery date,
                    // so no delivery date is reported.
                    return DateTime.MinValue;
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
        /// Gets the object containing the period specific properties.
        /// </summary>
        public Period Period { get; private set; }


        /// <summary>
        /// Gets the object containing the Calendar specific properties.
        /// </summary>
        public Calendar Calendar { get; private set; }

        /// <summary>
        /// Gets the constructing Mapi item.
        /// </summary>
        protected internal new AppointmentItemWrapper Item { get; private set; }

        /// <summary>
        /// Gets the item wrapper.
        /// </summary>
        protected override Mapi.Items.Item.IItemWrapper ItemWrapper
        {
            get
            {
                return Item;
            }
        }

        /// <summary>
        /// Gets the envelope Mapi item.
        /// </summary>
        protected override IEnvelopeWrapper EnvelopeWrapper
        {
            get
            {
                return Item;
            }
        }
        /// <summary>
        /// Prints the Mapi item.
        /// </summary>
        public override void PrintOut()
        {
            try
            {
                // Printing goes through the mail client. A COM failure follows the same
                // rethrow-or-wrap rule as the property getters.
                Item.PrintOut();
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

        /// <summary>
        /// Displays the item.
        /// </summary>
        /// <param name="modal">True to display the item model.</param>
        public override void Display(object modal)
        {
            try
            {
                // The modal value is passed to the mail client without change.
                Item.Display(modal);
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

        /// <summary>
        /// Gets the occurrence item of the recurring item at the given time.
        /// </summary>
        /// <param name="startDate">Occurrence date.</param>
        public override Item GetOccurrenceAt(DateTime startDate)
        {
            try
            {
                // The pattern is a COM object owned by this method, and the finally block below
                // always disposes it.
                var recurrencePattern = Item.GetRecurrencePattern();
                // Hour offset added to startDate for each attempt. It grows after every call,
                // including calls that fail.
                int hourOffset = 0;
                AppointmentItem specificAppointment = null;
                try
                {
                do
                {
                try
                {
                    // GetOccurrence only matches an occurrence at that exact time, so the search
                    // steps forward one hour at a time. With hourOffset from 0 to 11 it tries startDate,
                    // startDate+1h, up to startDate+11h, which is at most 12 attempts.
                    specificAppointment = recurrencePattern.GetOccurrence(startDate.AddHours(hourOffset++));
                    // The occurrence is detached from the pattern so that disposing the pattern in
                    // the finally block does not also release the occurrence that is returned.
                    recurrencePattern.RemoveChildObject(specificAppointment);
                }
                catch(COMException exc)
                {
                    // A partly obtained occurrence is released and reset to null, so the loop
                    // condition keeps searching and nothing leaks.
                    if (specificAppointment != null)
                    {
                        specificAppointment.Dispose();
                        specificAppointment = null;
                    }
                    // Errors the handler does not ask to rethrow are treated as "no occurrence at
                    // this hour", and the search continues.
                    if (MapiExceptionHandler.Handle(exc, null, LoggingProperties))
                    {
                    throw;
                    }
                }
                }while (specificAppointment == null && hourOffset < 12);
                }
                finally
                {
                    recurrencePattern.Dispose();
                }
                // Null means no occurrence started within 12 hours of startDate. A found
                // occurrence becomes a new Appointment in the same session and store.
                return (specificAppointment != null ? new Appointment(new AppointmentItemWrapper(specificAppointment), Session, StoreId) : null);                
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

        /// <summary>
        /// Returns a stream to the contents of the Mapi item.
        /// </summary>
        /// <returns>A stream to the contents of the Mapi item.</returns>
        public override Stream ContentStream()
        {
            // Handle the case Mapi is not allowing to save it directly in memory.
            // Save it to a file and gets a stream to the file.
            string fileName = Path.GetTempFileName();

            try
            {
                Item.SaveAs(fileName);
            }
            catch
            {
                File.Delete(fileName);
                throw;
            }

            // The stream reads the file that was just saved, not the item in memory.
            return new TempFileStream(fileName);
        }

        /// <summary>
        /// Pushes the wanted properties into the document info.
        /// </summary>
        /// <param name="outputProperties">The property list where the properties will be pushed into.</param>
        /// <param name="extractionElseSource">True if 'documentInfo' is for extraction, false for source.</param>
        public override void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            // The base, period and calendar properties are pushed first, each handling its own
            // errors, so a failure below cannot remove them.
            base.PushInto(outputProperties, extractionElseSource);
            Period.PushInto(outputProperties, extractionElseSource);
            Calendar.PushInto(outputProperties, extractionElseSource);            

            try
            {
                // Subject, importance and thread are only pushed for extraction, not for source.
                if (extractionElseSource)
                {
                    // Each getter is passed as a lambda, so it is only evaluated inside
                    // SafeAddProperty.
                    outputProperties.SafeAddProperty("subject", () => Subject, () => LoggingProperties);
                    outputProperties.SafeAddProperty("importance", () => (int)Importance, () => LoggingProperties);
                    outputProperties.SafeAddProperty("thread", () => Thread, () => LoggingProperties);                  
                }
            }
            catch (COMException e)
            {
                // A COM error the handler does not rethrow ends this block early. Properties
                // already added stay in the list, later ones are skipped, and the failure is only
                // logged at debug level.
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }

                // Known issues can be ignored.
                e.Handle(Logger.Level.Debug, "Failed to add some properties.", LoggingProperties);
            }
        }

        /// <summary>
        /// Pushes the document info (extraction) into the document info.
        /// </summary>
        /// <param name="documentInfo">The document info to push.</param>
        public override void PushInto(IDocumentInfo documentInfo)
        {
            base.PushInto(documentInfo);
        }


        /// <summary>
        /// Pushes the raw document into a file.
        /// </summary>
        /// <param name="outputContentStream">The output stream where the content will be pushed into.</param>
        /// <param name="outputType">The output content type.</param>
        public override void PushInto(Stream outputContentStream, DocumentContentType outputType)
        {
            base.PushInto(outputContentStream, outputType);
        }



        /// <summary>
        /// Wrapper class for the appointment item (allows replacing the item with a pst-specific class).
        /// </summary>
        public class AppointmentItemWrapper : AppointmentItem, Envelope.IEnvelopeWrapper, Period.IPeriodWrapper, Calendar.ICalendarWrapper, Item.IItemWrapper, IDisposable
        {
            #region Constructors / Destructor

            /// <summary>
            /// Constructs an AppointmentItemWrapper.
            /// </summary>
            /// <param name="item">The appointment item.</param>
            public AppointmentItemWrapper(object item)
            : base((COMObject)item)
            {
            }
            #endregion Constructors / destructor

            #region Envelope.IEnvelopeWrapper properties

            /// <summary>
            /// Appointments expose no To, CC or BCC text to the envelope; recipients are available
            /// through Recipients instead.
            /// </summary>
            public string To
            {
                get
                {
                    return string.Empty;
                }
            }

            public string CC
            {
                get
                {
                    return string.Empty;
                }
            }

            public string BCC
            {
                get
                {
                    return string.Empty;
                }
            }

            /// <summary>
            /// Appointments always report no flag to the envelope.
            /// </summary>
            public OlFlagStatus FlagStatus
            {
                get
                {
                    return OlFlagStatus.olNoFlag;
                }
            }

            /// <summary>
            /// The explicit interface members below forward to the wrapped appointment's own
            /// properties, so this class can satisfy several wrapper interfaces at once.
            /// </summary>
            string Envelope.IEnvelopeWrapper.ConversationTopic
            {
                get
                {
                    return base.ConversationTopic;
                }
            }

            string Envelope.IEnvelopeWrapper.Body
            {
                get
                {
                    return base.Body;
                }
            }

            NetOffice.OutlookApi.Attachments Envelope.IEnvelopeWrapper.Attachments
            {
                get
                {
                    return base.Attachments;
                }
            }

            Recipients Envelope.IEnvelopeWrapper.Recipients
            {
                get
                {
                    return base.Recipients;
                }
            }

            #endregion Envelope.IEnvelopeWrapper properties

            #region Period.IPeriodWrapper properties

            public DateTime ReminderTime
            {
                get
                {
                    // Without a reminder, NullDateTime is returned. Period.ReminderDate turns that
                    // into MinValue.
                    if (!base.ReminderSet)
                    {
                        return Mapi.Items.Item.NullDateTime;
                    }
                    // The reminder time is derived from the start. For example, a start of 10:00
                    // with 15 minutes before start gives 09:45, still in the appointment's local
                    // time.
                    return base.Start - TimeSpan.FromMinutes(base.ReminderMinutesBeforeStart);
                }
            }

            bool Period.IPeriodWrapper.ReminderSet
            {
                get
                {
                    return base.ReminderSet;
                }
            }

            string Period.IPeriodWrapper.Mileage
            {
                get
                {
                    return base.Mileage;
                }
            }

            string Period.IPeriodWrapper.BillingInformation
            {
                get
                {
                    return base.BillingInformation;
                }
            }

            string Period.IPeriodWrapper.Companies
            {
                get
                {
                    return base.Companies;
                }
            }

            DateTime Period.IPeriodWrapper.Start
            {
                get
                {
                    return base.Start;
                }
            }

            DateTime Period.IPeriodWrapper.End
            {
                get
                {
                    return base.End;
                }
            }

            bool Period.IPeriodWrapper.IsRecurring
            {
                get
                {
                    return base.IsRecurring;
                }
            }

            #endregion Period.IPeriodWrapper properties


            #region Calendar.ICalendarWrapper properties

            OlBusyStatus Calendar.ICalendarWrapper.BusyStatus
            {
                get
                {
                    return base.BusyStatus;
                }
            }

            OlMeetingStatus Calendar.ICalendarWrapper.MeetingStatus
            {
                get
                {
                    return base.MeetingStatus;
                }
            }

            OlResponseStatus Calendar.ICalendarWrapper.ResponseStatus
            {
                get
                {
                    return base.ResponseStatus;
                }
            }          

            string Calendar.ICalendarWrapper.Organizer
            {
                get
                {
                    return base.Organizer;
                }
            }

            string Calendar.ICalendarWrapper.RequiredAttendees
            {
                get
                {
                    return base.RequiredAttendees;
                }
            }

            string Calendar.ICalendarWrapper.OptionalAttendees
            {
                get
                {
                    return base.OptionalAttendees;
                }
            }

            string Calendar.ICalendarWrapper.Resources
            {
                get
                {
                    return base.Resources;
                }
            }

            string Calendar.ICalendarWrapper.Location
            {
                get
                {
                    return base.Location;
                }
            }

            #endregion Calendar.ICalendarWrapper properties

            #region Item.IItemWrapper properties

            string Item.IItemWrapper.EntryID
            {
                get
                {
                    return base.EntryID;
                }
            }

            object Item.IItemWrapper.Parent
            {
                get
                {
                    return base.Parent;
                }
            }

            string Item.IItemWrapper.Subject
            {
                get
                {
                    return base.Subject;
                }
            }

            PropertyAccessor Item.IItemWrapper.PropertyAccessor
            {
                get
                {
                    return base.PropertyAccessor;
                }
            }

            _NameSpace Item.IItemWrapper.Session
            {
                get
                {
                    return base.Session;
                }
            }

            DateTime Item.IItemWrapper.LastModificationTime
            {
                get
                {
                    return base.LastModificationTime;
                }
            }

            DateTime Item.IItemWrapper.CreationTime
            {
                get
                {
                    return base.CreationTime;
                }
            }

            string Item.IItemWrapper.MessageClass
            {
                get
                {
                    return base.MessageClass;
                }
            }

            OlDownloadState Item.IItemWrapper.DownloadState
            {
                get
                {
                    return base.DownloadState;
                }
            }

            int Item.IItemWrapper.Size
            {
                get
                {
                    return base.Size;
                }
            }

            string Item.IItemWrapper.Categories
            {
                get
                {
                    return base.Categories;
                }
            }

            OlSensitivity Item.IItemWrapper.Sensitivity
            {
                get
                {
                    return base.Sensitivity;
                }
            }

            OlImportance Item.IItemWrapper.Importance
            {
                get
                {
                    return base.Importance;
                }
            }
            #endregion Item.IItemWrapper properties
        }
    }
}
