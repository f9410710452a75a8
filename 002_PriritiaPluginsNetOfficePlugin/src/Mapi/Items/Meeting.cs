/*
 * Wraps an Outlook meeting item (a request, response or cancellation) so the plugin can read its
 * dates, run item actions and emit indexing properties. The nested MeetingItemWrapper extends
 * NetOffice's MeetingItem, looks up the associated appointment once it is found and keeps it, and
 * builds To, CC and BCC from it or from the recipients. The outer class keeps its own Appointment,
 * or AppointmentMaster for recurring ones, built from that wrapper. Most members pass a
 * COMException to MapiExceptionHandler, which either rethrows it or lets it be wrapped in
 * OutlookMapiException. PushInto picks what to emit by whether the item is a request and whether
 * an appointment exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Priritia.Common.Definitions.Fields.Types;
using Priritia.Common.Library;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.Exception;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Plugins.NetOfficePlugin.Sources;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    /// <summary>
    /// Implements both the meeting and the mail source-item interfaces over the same wrapped
    /// Outlook item.
    /// </summary>
    internal class Meeting : Envelope, IMeetingSourceItem, IMailSourceItem
    {
        /// <summary>
        /// Filled on first successful read of AssociatedAppointment and released in Dispose; it
        /// stays null while no appointment is found, so each read retries the lookup.
        /// </summary>
        private Appointment m_associatedAppointment;

        #region NetOffice stuff

        /// <summary>
        /// Extends NetOffice's MeetingItem and also implements the envelope and item wrapper
        /// interfaces, so the base classes can read envelope and item data through this object.
        /// </summary>
        public class MeetingItemWrapper : MeetingItem, IEnvelopeWrapper, IItemWrapper
        {
            public MeetingItemWrapper(object item)
                : base((NetOffice.COMObject)item)
            {
            }

            /// <summary>
            /// Kept apart from the outer class's m_associatedAppointment; this one holds the raw
            /// NetOffice wrapper.
            /// </summary>
            private Priritia.Plugins.NetOfficePlugin.Mapi.Items.Appointment.AppointmentItemWrapper m_associatedAppointment = null;
            /// <summary>
            /// Hides the base property. GetAssociatedAppointment(false) asks Outlook for the
            /// appointment without adding it to the calendar; a found result is cached, but a null
            /// result is not, so later reads call Outlook again.
            /// </summary>
            public new Priritia.Plugins.NetOfficePlugin.Mapi.Items.Appointment.AppointmentItemWrapper AssociatedAppointment
            {
                get
                {
                    if (m_associatedAppointment != null)
                        return m_associatedAppointment;

                    var appointment = base.GetAssociatedAppointment(false);
                    if (appointment != null)
                        return m_associatedAppointment = new Priritia.Plugins.NetOfficePlugin.Mapi.Items.Appointment.AppointmentItemWrapper(appointment);
                    else
                        return null;
                }
            }

            /// <summary>
            /// Returns the names of the invited people.
            /// </summary>
            public string To
            {
                get
                {
                    // With an appointment, only its required attendees are returned and the sender
                    // is not added.
                    if (AssociatedAppointment != null)
                        return AssociatedAppointment.RequiredAttendees;

                    // The sender always comes first; for sender "A" and recipients "B" and "C" the
                    // result is "A; B; C".
                    var dest = new List<string> { SenderName };
                    var recipients = Recipients;
                    // With no recipients collection the result is the sender name alone.
                    if (recipients == null)
                        return SenderName;

                    try
                    {
                        // Outlook collections are 1-based, so indexing runs from 1 through Count
                        // inclusive.
                        for (var i = 1; i <= recipients.Count; ++i)
                        {
                            // A recipient that fails with a COMException is skipped and the rest
                            // are still listed.
                            try
                            {
                                var recipient = recipients[i];
                                dest.Add(recipient.Name);
                            }
                            catch (COMException)
                            {
                            }
                        }
                    }
                    finally
                    {
                        // Releases the COM collection even if the loop throws an exception other
                        // than COMException.
                        if (recipients != null) recipients.Dispose();
                    }

                    return string.Join("; ", dest);
                }
            }
            
            /// <summary>
            /// Returns the names of the optional attendees.
            /// </summary>
            public string CC
            {
                get
                {
                    // Returns an empty string, not null, when there is no appointment.
                    if (AssociatedAppointment == null)
                        return string.Empty;

                    return AssociatedAppointment.OptionalAttendees; 
                }
            }

            public string BCC
            {
                // Always empty.
                get { return string.Empty; }
            }

            /// <summary>
            /// Releases the cached appointment wrapper only on explicit disposal, after the base
            /// wrapper.
            /// </summary>
            public override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing && m_associatedAppointment != null)
                {
                    m_associatedAppointment.Dispose();
                    m_associatedAppointment = null;
                }
            }
        }

        /// <summary>
        /// Hides the base Item with the meeting-specific wrapper; set only by the constructor.
        /// </summary>
        protected internal new MeetingItemWrapper Item { get; private set; }

        #endregion

        protected internal Meeting(NetOffice.COMObject item, Session session, StoreId storeId)
            : base(session, storeId)
        {
            Item = new MeetingItemWrapper(item);
        }

        public override DateTime SubmitDate
        {
            get
            {
                try
                {
                    // A date is returned only when the item was sent and SentOn differs from
                    // NullDateTime; it is converted to UTC, and otherwise DateTime.MinValue stands
                    // for no date.
                    return Item.Sent && Item.SentOn != NullDateTime
                             ? Item.SentOn.ToUniversalTime()
                             : DateTime.MinValue;
                }
                catch (COMException e)
                {
                    // A true result from the handler rethrows the original COMException unchanged;
                    // otherwise it is wrapped and described with the item's logging properties.
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                        throw;

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public override DateTime DeliveryDate
        {
            get
            {
                try
                {
                    // Unlike SubmitDate there is no Sent check; only ReceivedTime against
                    // NullDateTime decides.
                    return Item.ReceivedTime != NullDateTime
                               ? Item.ReceivedTime.ToUniversalTime()
                               : DateTime.MinValue;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                        throw;

                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        public override DateTime DisplayDate
        {
            // Shows the delivery date, so it carries the same UTC conversion and MinValue case.
            get { return DeliveryDate; }
        }

        protected Appointment AssociatedAppointment
        {
            get
            {
                try
                {
                    if (m_associatedAppointment != null)
                        return m_associatedAppointment;

                    if (Item.AssociatedAppointment == null)
                        return null;

                    // Recurring appointments become an AppointmentMaster, others a plain
                    // Appointment; the repeated reads of Item.AssociatedAppointment reuse the
                    // wrapper's cache once it is found.
                    return m_associatedAppointment = Item.AssociatedAppointment.IsRecurring
                                                         ? new AppointmentMaster(Item.AssociatedAppointment, Session, StoreId)
                                                         : new Appointment(Item.AssociatedAppointment, Session, StoreId);
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                        throw;
                    
                    throw new OutlookMapiException(e).Describe(LoggingProperties);
                }
            }
        }

        protected override Item.IItemWrapper ItemWrapper
        {
            get { return Item; }
        }

        protected override Envelope.IEnvelopeWrapper EnvelopeWrapper
        {
            get { return Item; }
        }

        protected bool IsMeetingRequest
        {
            get
            {
                // True for meeting requests only (IPM.Schedule.Meeting.Request and its sub-classes), not
                // for responses or cancellations.
                return OutlookDocumentContentType.IsPartOf(Item.MessageClass, "IPM.Schedule.Meeting.Request");
            }
        }

        /// <summary>
        /// The cached Appointment is released only on explicit disposal, after the base class.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing && m_associatedAppointment != null)
            {
                m_associatedAppointment.Dispose();
                m_associatedAppointment = null;
            }
        }

        public override void PrintOut()
        {
            try
            {
                Item.PrintOut();
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    throw;

                throw new OutlookMapiException(e).Describe(LoggingProperties);
            }
        }

        public override void Display(object modal)
        {
            try
            {
                Item.Display(modal);
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    throw;

                throw new OutlookMapiException(e).Describe(LoggingProperties);
            }
        }

        public override Item Forward()
        {
            try
            {
                // Forwarding yields another Meeting on the same session and store, while Reply and
                // ReplyAll yield Mail.
                return new Meeting(Item.Forward(), Session, StoreId);
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    throw;

                throw new OutlookMapiException(e).Describe(LoggingProperties);
            }
        }

        public override object Move(Priritia.Plugins.NetOfficePlugin.Mapi.Sources.Folder destFldr)
        {
            try
            {
                // Returns whatever the COM Move call returns, without wrapping it in an item
                // class.
                return Item.Move(destFldr.MapiFolder);
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    throw;

                throw new OutlookMapiException(e).Describe(LoggingProperties);
            }
        }

        public override Item Reply()
        {
            try
            {
                return new Mail(Item.Reply(), Session, StoreId);
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    throw;

                throw new OutlookMapiException(e).Describe(LoggingProperties);
            }
        }

        public override Item ReplyAll()
        {
            try
            {
                return new Mail(Item.ReplyAll(), Session, StoreId);
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    throw;

                throw new OutlookMapiException(e).Describe(LoggingProperties);
            }
        }

        public override Stream ContentStream()
        {
            // GetTempFileName already creates an empty file, so it must be deleted if saving
            // fails.
            var tmpFile = Path.GetTempFileName();
            try
            {
                Item.SaveAs(tmpFile);
            }
            catch
            {
                File.Delete(tmpFile);
                throw;
            }
            // On success the temp file path is handed to TempFileStream.
            return new TempFileStream(tmpFile);
        }

        public override void PushInto(Interop.IndexingPlugins.IDocumentInfo documentInfo)
        {
            base.PushInto(documentInfo);
        }

        /// <summary>
        /// Four cases: a request with an appointment gets envelope properties plus the
        /// appointment's period and calendar; a request without one gets envelope properties plus
        /// from and to; a non-request with an appointment gets only the appointment's own
        /// properties; a non-request without one gets envelope properties plus from and to.
        /// </summary>
        public override void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            var noAppointment = false;
            try
            {
                if (IsMeetingRequest)
                {
                    base.PushInto(outputProperties, extractionElseSource);

                    if (AssociatedAppointment != null)
                    {
                        AssociatedAppointment.Period.PushInto(outputProperties, extractionElseSource);
                        AssociatedAppointment.Calendar.PushInto(outputProperties, extractionElseSource);
                    }
                    else
                    {
                        noAppointment = true;
                    }
                }
                else if (AssociatedAppointment != null)
                {
                    // Here the base envelope properties are not pushed at all; the appointment
                    // supplies everything.
                    AssociatedAppointment.PushInto(outputProperties, extractionElseSource);
                }
                else
                {
                    base.PushInto(outputProperties, extractionElseSource);
                    noAppointment = true;
                }

                if (noAppointment)
                {
                    // From and To are passed as delegates together with the logging properties, so
                    // they are read by SafeAddProperty.
                    outputProperties.SafeAddProperty("from", () => From, () => LoggingProperties);
                    outputProperties.SafeAddProperty("to", () => To, () => LoggingProperties);
                }
            }
            catch (COMException e)
            {
                // If the handler does not rethrow, the failure is logged as a warning and any
                // properties already added remain in the list.
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    throw;

                e.Handle(Common.Logging.Logger.Level.Warning, "Failed to add some properties.", LoggingProperties);
            }
        }

        public override void PushInto(Stream outputContentStream, Common.Definitions.SearchPlatform.DocumentContentType outputType)
        {
            base.PushInto(outputContentStream, outputType);
        }
    }
}
