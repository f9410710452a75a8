using System;
using System.Runtime.InteropServices;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using Priritia.Plugins.CommonPlugin;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using Interop.IndexingPlugins;
using NetOffice;
using NetOffice.OutlookApi.Enums;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    /// <summary>
    /// The master of a recurring appointment. Its occurrences, built from the recurrence pattern,
    /// are its sub-documents besides the attachments; a modified occurrence is an exception.
    /// </summary>
    internal class AppointmentMaster : Appointment
    {
        protected internal AppointmentMaster(AppointmentItemWrapper item, Session session, StoreId storeId)
            : base(item, session, storeId)
        {
        }

        protected internal AppointmentMaster(COMObject item, Session session, StoreId storeId)
            : base(item, session, storeId)
        {
        }

        /// <summary>
        /// Gets the occurrence starting at the id's start. The occurrence holds this master, which
        /// its caller releases through DisposeMaster.
        /// </summary>
        public AppointmentOccurrence GetAppointmentOccurrence(AppointmentOccurrenceId appointmentOccurrenceId)
        {
            try
            {
                using (var recurrencePattern = Item.GetRecurrencePattern())
                {
                    return GetAppointmentOccurrence(recurrencePattern, appointmentOccurrenceId);
                }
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
        /// The occurrences change without the master being replaced.
        /// </summary>
        public override void PushInto(IDocumentInfo documentInfo)
        {
            base.PushInto(documentInfo);
            documentInfo.VolatileSubDocuments = true;
        }

        /// <summary>
        /// Pulls the attachments, then each occurrence: one try per day from the pattern's start
        /// at the master's start time, up to the pattern's end, or a year from today when the
        /// series has no end. A day without an occurrence is skipped.
        /// </summary>
        public override void PushSubDocumentsInto(DocumentExtractorCallback extractionCallback)
        {
            base.PushSubDocumentsInto(extractionCallback);
            try
            {
                using (var recurrencePattern = Item.GetRecurrencePattern())
                {
                    DateTime end = recurrencePattern.NoEndDate ? DateTime.Today.AddYears(1) : recurrencePattern.PatternEndDate.Date.AddDays(1);
                    for (DateTime start = recurrencePattern.PatternStartDate.Date + Item.Start.TimeOfDay; start < end; start = start.AddDays(1))
                    {
                        AppointmentOccurrence occurrence;
                        try
                        {
                            occurrence = GetAppointmentOccurrence(recurrencePattern, new AppointmentOccurrenceId(start));
                        }
                        catch (COMException e)
                        {
                            if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                            {
                                throw;
                            }
                            continue;
                        }

                        using (occurrence)
                        {
                            try
                            {
                                extractionCallback.PullFrom(occurrence);
                            }
                            catch (OutlookException oe)
                            {
                                oe.Handle(Logger.Level.Info, "Failed to notify a sub-document.", occurrence.LoggingProperties);
                            }
                        }
                    }
                }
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
        /// Occurrences are identified by their start, so they offer the MAPI format only.
        /// </summary>
        public override DocumentContentFormatList GetSubDocumentContentFormats(SubDocumentId subDocumentId)
        {
            return subDocumentId is AppointmentOccurrenceId
                       ? new DocumentContentFormatList { OutlookPlugin.ContentFormatMapi }
                       : base.GetSubDocumentContentFormats(subDocumentId);
        }

        /// <summary>
        /// Builds the occurrence the pattern has at the id's start; throws COMException when there
        /// is none. The occurrence is detached from the pattern so it outlives the pattern.
        /// </summary>
        private AppointmentOccurrence GetAppointmentOccurrence(NetOffice.OutlookApi.RecurrencePattern recurrencePattern, AppointmentOccurrenceId appointmentOccurrenceId)
        {
            var occurrenceItem = recurrencePattern.GetOccurrence(appointmentOccurrenceId.Start);
            AppointmentOccurrence occurrence = occurrenceItem.RecurrenceState == OlRecurrenceState.olApptException
                ? new AppointmentException(this, occurrenceItem, appointmentOccurrenceId, Session, StoreId)
                : new AppointmentOccurrence(this, occurrenceItem, appointmentOccurrenceId, Session, StoreId);
            recurrencePattern.RemoveChildObject(occurrenceItem);
            recurrencePattern.RemoveChildObject(occurrence.Item);
            return occurrence;
        }
    }
}
