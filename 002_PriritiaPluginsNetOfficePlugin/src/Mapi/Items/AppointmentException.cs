/*
 * A subclass of AppointmentOccurrence that adds no behaviour of its own. Its constructor forwards
 * every argument to the base, and each of its three PushInto overrides calls the base version, so
 * it yields the same properties, document info and content stream as an occurrence.
 */
using System.Runtime.InteropServices;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using NetOffice;
using OutlookApi = NetOffice.OutlookApi;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Definitions.Fields;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.System.Strings;
using Priritia.Common.Definitions.Uri;
using Priritia.Utils.String;
using Interop.IndexingPlugins;
using System.IO;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    internal class AppointmentException : AppointmentOccurrence
    {
        /// <summary>
        /// All five arguments go unchanged to AppointmentOccurrence, which keeps the master and
        /// occurrence id and hands the item, session and store id on to Appointment.
        /// </summary>
        protected internal AppointmentException(AppointmentMaster appointmentMaster, COMObject item, AppointmentOccurrenceId appointmentOccurrenceId, Session session, StoreId storeId)
            : base(appointmentMaster, item, appointmentOccurrenceId, session, storeId)
        {
        }

        public override void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {

            // The base call runs first and already adds the occurrence's extraction-only location
            // properties.
            base.PushInto(outputProperties, extractionElseSource);

            try
            {
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }
                e.Handle(Logger.Level.Error, "Failed to add some properties.", LoggingProperties);
            }
        }

        public override void PushInto(Interop.IndexingPlugins.IDocumentInfo documentInfo)
        {
            base.PushInto(documentInfo);
        }

        public override void PushInto(Stream outputContentStream, DocumentContentType outputType)
        {
            base.PushInto(outputContentStream, outputType);
        }

    }
}
