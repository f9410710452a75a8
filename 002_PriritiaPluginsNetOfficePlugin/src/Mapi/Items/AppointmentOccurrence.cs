/*
 * Models one occurrence of a recurring appointment: it sits over the master's COM item but answers
 * several members from the master or from the occurrence id. The display date comes from the
 * occurrence id's start, while message class, parent folder, attachments and the content stream
 * are taken from the master. ProvideContent builds a URI from the store, the master's folder ids,
 * the master's item id and the occurrence id, and only for the MAPI content format. COM failures
 * follow one pattern: MapiExceptionHandler decides whether the original exception is rethrown, and
 * otherwise it is wrapped in an OutlookMapiException carrying the logging properties.
 * DisposeMaster releases the master, so it must come after every call that reads it.
 */
using System;
using System.Runtime.InteropServices;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.Exception;
using Priritia.Common.Library.COM;
using Priritia.Common.Logging;
using NetOffice;
using OutlookApi = NetOffice.OutlookApi;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using Priritia.Plugins.CommonPlugin;
using Priritia.Common.Definitions.SearchPlatform;
using System.IO;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    internal class AppointmentOccurrence : Appointment, Priritia.Plugins.CommonPlugin.ISubDocument
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AppointmentOccurrence"/> class.
        /// </summary>
        /// <param name="appointmentMaster">The master AppointmentItem.</param>
        /// <param name="item">The masters inner COMObject.</param>
        /// <param name="appointmentOccurrenceId">The appointment occurrence id.</param>
        protected internal AppointmentOccurrence(AppointmentMaster appointmentMaster, COMObject item, AppointmentOccurrenceId appointmentOccurrenceId, Session session, StoreId storeId)
            : base(item, session, storeId)
        {
            // The master stays set until DisposeMaster clears it, and the members not specific to
            // this occurrence read from it.
            m_appointmentMaster = appointmentMaster;
            m_appointmentOccurrenceId = appointmentOccurrenceId;
        }
        #endregion Constructors

        #region Properties

        #region SubDocumentId

        public ISubDocumentId SubDocumentId
        {
            // The occurrence id itself is returned as the ISubDocument id, with no conversion.
            get { return m_appointmentOccurrenceId; }
        }

        #endregion SubDocumentId

        #region DisplayDate

        public override System.DateTime DisplayDate
        {
            get
            {
                try
                {
                    // Uses the occurrence's own start. ToUniversalTime converts a Local or
                    // Unspecified value as local time and leaves a Utc value unchanged; for
                    // example, 10:00 in a UTC+2 zone becomes 08:00 UTC.
                    return m_appointmentOccurrenceId.Start.ToUniversalTime();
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
        #endregion DisplayDate

        #region MessageClass

        public override string MessageClass
        {
            get
            {
                try
                {
                    return m_appointmentMaster.MessageClass;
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

        #endregion MessageClass

        #region Parent

        public override Folder ParentFolder
        {
            get
            {
                try
                {
                    // A cached folder is reused until its underlying MAPI folder has been
                    // disposed; after that the master's parent is looked up again.
                    if (ParentFolderCache != null && !ParentFolderCache.MapiFolder.IsDisposed)
                    {
                        return ParentFolderCache;
                    }

                    var parent = m_appointmentMaster.Item.Parent as COMObject;
                    var parentFolder = parent as OutlookApi.MAPIFolder;

                    // A parent that is not a MAPI folder is disposed here, and null is returned
                    // without caching, so the next call asks again.
                    if (parentFolder == null)
                    {
                        if (parent != null)
                            parent.Dispose();
                        return null;
                    }

                    ParentFolderCache = new Folder(parentFolder, Session, StoreId);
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

        #endregion Parent

        #region IDocumentBase Members

        public override void PushInto(Interop.IndexingPlugins.IDocumentInfo documentInfo)
        {
            base.PushInto(documentInfo);
        }

        public override void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            base.PushInto(outputProperties, extractionElseSource);

            try
            {
                if (extractionElseSource)
                { // Extraction
                    // Both keys get the same DisplayLocation value, and only in extraction mode.
                    // The lambdas defer reading the value and building logging properties until
                    // SafeAddProperty invokes them.
                    outputProperties.SafeAddProperty("displaylocation", () => DisplayLocation, () => LoggingProperties);
                    outputProperties.SafeAddProperty("location", () => DisplayLocation, () => LoggingProperties);
                }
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

        public override void PushInto(Stream outputContentStream, DocumentContentType outputType)
        {
            // The content comes entirely from the master, so an occurrence streams the same body
            // as the master item.
            m_appointmentMaster.PushInto(outputContentStream, outputType);
        }

        #endregion

        #region IWrapableObject Members

        public object ProvideContent(DocumentContentFormat requestedFormat)
        {
            if (OutlookPlugin.ContentFormatMapi.Equals(requestedFormat))
            {
                // The URI identifies the occurrence by store, the master's folder ids, the
                // master's item id and the occurrence id. Reading the master's ParentFolder here
                // may fetch and cache that folder.
                AppointmentOccurrenceUri uri = new AppointmentOccurrenceUri(StoreId, m_appointmentMaster.ParentFolder.FolderUri.FolderIds, m_appointmentMaster.ItemId, m_appointmentOccurrenceId);
                return uri;
            }
            else
            {
                // Any format other than OutlookPlugin.ContentFormatMapi is refused with an
                // exception that records the requested format.
                throw new OutlookMapiException().Describe("Could not provide this format for an AppointmentOccurrence.", "RequestedFormat", requestedFormat);
            }
        }

        #endregion

        #region Methods
        public void DisposeMaster()
        {
            // Thanks to the null check, repeated calls dispose the master only once. Afterwards,
            // members that dereference m_appointmentMaster would fail with a
            // NullReferenceException.
            if (m_appointmentMaster != null)
            {
                m_appointmentMaster.Dispose();
                m_appointmentMaster = null;
            }
        }

        protected internal override Attachments GetAttachments()
        {
            return m_appointmentMaster.GetAttachments();
        }

        protected override OutlookApi.Attachment GetInternalAttachment(AttachmentId attachmentId)
        {
            try
            {
                // The attachment is read from the master's own Attachments collection, indexed by
                // the id's Index, which matches GetAttachments also coming from the master.
                return m_appointmentMaster.Item.Attachments[attachmentId.Index];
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
        #endregion Methods

        private readonly AppointmentOccurrenceId m_appointmentOccurrenceId;

        private AppointmentMaster m_appointmentMaster;

        #endregion Properties
    }
}
