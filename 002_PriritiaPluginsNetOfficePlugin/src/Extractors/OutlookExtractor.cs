using System;
using System.IO;
using System.Collections.Generic;

using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Definitions.Uri;

using Priritia.Common.Library.Exception;
using Priritia.Common.Library.System.Strings;
using Priritia.Common.Library.COM;

using Priritia.Common.Logging;


using Priritia.Plugins.CommonPlugin;
using static Priritia.Plugins.CommonPlugin.Plugin;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;

using Priritia.Plugins.NetOfficePlugin.Mapi;
using Priritia.Plugins.NetOfficePlugin.Mapi.Items;

namespace Priritia.Plugins.NetOfficePlugin.Extractors
{
    /// <summary>
    /// Base class of Outlook extractors.
    /// </summary>
    public abstract class OutlookExtractor : DocumentExtractor, Interop.IndexingPlugins.IConfigurablePlugin, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Constructs an Outlook extractor.
        /// </summary>
        protected OutlookExtractor()
        {
            // The handler is one static instance shared by every Outlook extractor, so errors from
            // all subclasses go through the same object.
            ExceptionHandler = OutlookExceptionHandler;
        }

        /// <summary>
        /// Destructs an Outlook extractor.
        /// </summary>
        ~OutlookExtractor()
        {
            // The finalizer passes false: the session is shared and must not be disposed from the
            // finalizer thread. An explicit Dispose suppresses this finalizer.
            Dispose(false);
        }

        #endregion



        /// <summary>
        /// Gets this extractor's output content types.
        /// </summary>
        internal static DocumentContentTypeList OutputContentTypes
        {
            // A new list is built on every read, so callers may modify the result without
            // affecting other extractors.
            get { return new DocumentContentTypeList(OutlookPlugin.OutputContentTypes.VCardRdf,
                                                     OutlookPlugin.OutputContentTypes.TextXvCard,
                                                     OutlookPlugin.OutputContentTypes.OutlookHtml,
                                                     OutlookPlugin.OutputContentTypes.MessageRfc822,
                                                     OutlookPlugin.OutputContentTypes.TextPlain,
                                                     OutlookPlugin.OutputContentTypes.TextHtml); }
        }

        /// <summary>
        /// Gets this extractor's input content formats.
        /// </summary>
        internal static DocumentContentFormatList InputContentFormats
        {
            // IStorage is advertised here, but IsSupportedFormat and FetchItem accept only the
            // Mapi format.
            get { return new DocumentContentFormatList(OutlookPlugin.ContentFormatMapi, OutlookPlugin.ContentFormatIStorage); }
        }


        #region Members

        /// <summary>
        /// Exception handler shortcut.
        /// </summary>
        private static readonly OutlookExceptionHandler OutlookExceptionHandler = new OutlookExceptionHandler();

        /// <summary>
        /// Mapi session.
        /// </summary>
        private Session m_session;

        #endregion

        #region Properties

        /// <summary>
        /// Gets this extractor's configuration.
        /// </summary>
        /// <remarks>Subclasses should override this property with a non-static member, to support
        /// configuration properties that are not shared by all extractors.</remarks>
        internal abstract OutlookConfiguration Configuration { get; }

        /// <summary>
        /// Gets the exception handler.
        /// </summary>
        internal OutlookExceptionHandler ExceptionHandler { get; private set; }

        /// <summary>
        /// Gets this extractor's mapi session.
        /// </summary>
        protected Session Session
        {
            get
            {
                // The session is created lazily on first use, reusing an available existing
                // session when possible, and is then cached until Dispose clears it.
                m_session = m_session ??
                            Session.GetSession(Session.CreationOption.GetAvailableExistingOrCreate, Configuration);
                return m_session;
            }
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Sets this extractor's configuration properties.
        /// </summary>
        /// <param name="pluginConfig">Configuration properties.</param>
        public void SetConfig(Interop.GalvoviaShared.IPropertyList pluginConfig)
        {
            try
            {
                // Configuration is the subclass's static object, so settings applied here are
                // shared by every instance of that extractor type.
                Configuration.SetConfig(pluginConfig);
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);
                // The error is reported through the shared handler and then rethrown, so the
                // caller still sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Disposes all unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes all unmanaged resources.
        /// </summary>
        /// <param name="disposing">A boolean value to check if this object is being disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only Dispose passes true; the finalizer, or a session never created or already
            // disposed, returns early.
            if (!disposing || m_session == null)
            {
                return;
            }

            m_session.Dispose();
            // Clearing the field makes a second Dispose harmless and lets the Session getter open
            // a fresh session if the extractor is used again.
            m_session = null;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Checks whether or not an extractor supports a specified input format.
        /// </summary>
        /// <param name="requestedFormat">A requested input format.</param>
        /// <returns><see langword="true"/> if <paramref name="requestedFormat"/> is <see cref="OutlookPlugin.ContentFormatMapi"/>,
        ///          <see langword="false"/> otherwise.</returns>
        protected override bool IsSupportedFormat(DocumentContentFormat requestedFormat)
        {
            return requestedFormat.Equals(OutlookPlugin.ContentFormatMapi);
        }

        /// <summary>
        /// Saves a document's contents in a certain format.
        /// </summary>
        /// <param name="documentUri">Document's URI.</param>
        /// <param name="inputContentType">Document's input content type.</param>
        /// <param name="inputContentFormat">Document's input content format.</param>
        /// <param name="inputContent">The document's input content, as an instance of a class which depends on the
        ///                            document's input content <paramref name="inputContentFormat"/>.</param>
        /// <param name="outputContentType">Document's output content type.</param>
        /// <param name="outputContentStream">Stream to write the document's output content, or <see langword="null"/>
        ///                                   to avoid extracting it.</param>
        /// <param name="outputProperties">Property list where the document's output properties should be written, or
        ///                                <see langword="null"/> to avoid extracting them.</param>
        /// <param name="documentExtractorCallback">Instance of the class that handles this document's sub-documents
        ///                                         extractions.</param>
        /// <param name="extractionFlags">Extraction flags.</param>
        /// <param name="extractionSize">Extraction size.</param>
        /// <remarks>All errors encountered after having received this method call are fatal. To be seen as
        ///          non-fatal, exceptions should only be raised from <see cref="IDocumentExtractor.SetConfig"/>, as they
        ///          will be logged but won't be considered fatal.</remarks>
        protected override void InternalExtractData(SysUri documentUri, DocumentContentType inputContentType,
                                                    DocumentContentFormat inputContentFormat, object inputContent,
                                                    DocumentContentType outputContentType, Stream outputContentStream,
                                                    PropertyList outputProperties, DocumentExtractorCallback documentExtractorCallback,
                                                    Interop.IndexingPlugins.ExtractionFlags extractionFlags, int extractionSize)
        {
            Item item = null;

            try
            {
                item = FetchItem(inputContentFormat, inputContent);

                if (item == null)
                {
                    // A null item is turned into an exception so the catch block below still
                    // describes it with the URI and reports it.
                    throw new OutlookObjectNotFoundException("Could not fetch item.");
                }

                if (outputProperties != null)
                {
                    // Properties are pushed before the header-only check, so a header-only item
                    // still yields its properties even though the call then throws.
                    item.PushInto(outputProperties, true);
                }

                // If the item has no or only part of its body available, don't attempt to push its contents or sub-documents.

                if (item.IsHeaderOnly)
                {
                    // Sub-documents and body content are skipped by throwing, which also makes the
                    // whole extraction count as failed for the caller.
                    throw new OutlookNoContentException("No content available.");
                }

                // Sub-documents are pushed only when the caller asked for them and supplied a
                // callback to receive them.
                if (extractionFlags.HasFlag(Interop.IndexingPlugins.ExtractionFlags.EXTRACT_SUB_DOCUMENTS) &&
                    documentExtractorCallback != null)
                {
                    item.PushSubDocumentsInto(documentExtractorCallback);
                }

                if (outputContentStream != null)
                {
                    item.PushInto(outputContentStream, outputContentType);
                }
            }
            catch (Exception e)
            {
                if (item != null)
                {
                    // The item's own logging properties are preferred; the document URI is the
                    // fallback when fetching failed before an item existed.
                    e.Describe(item.LoggingProperties);
                }
                else
                {
                    e.Describe("Uri", documentUri.ToString());
                }

                ExceptionHandler.Handle(e);
                throw;
            }
            finally
            {
                if (item != null)
                {
                    // An occurrence is obtained from its master, so the master is released here as
                    // well as the occurrence itself.
                    if (item is AppointmentOccurrence)
                    {
                        var occurrence = (AppointmentOccurrence) item;
                        occurrence.DisposeMaster();
                    }
                    item.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets sub-documents' content formats.
        /// </summary>
        /// <param name="subDocumentId">Sub-document's identifier.</param>
        /// <param name="parentDocumentContentFormat">Parent document's content format.</param>
        /// <param name="parentDocumentContent">The parent document's content, as an instance of a class which depends on its content format.</param>
        /// <returns>List containing available sub-documents' content formats.</returns>
        protected override DocumentContentFormatList InternalGetSubDocumentContentFormats(ISubDocumentId subDocumentId,
            DocumentContentFormat parentDocumentContentFormat, object parentDocumentContent)
        {
            Item item = null;
            try
            {
                item = FetchItem(parentDocumentContentFormat, parentDocumentContent);
                // A missing item returns null here instead of throwing, unlike
                // InternalExtractData.
                return item == null ? null : item.GetSubDocumentContentFormats(SubDocumentId.Wrap(subDocumentId));
            }
            catch (Exception e)
            {
                if (item != null)
                {
                    e.Describe(item.LoggingProperties);
                }
                
                ExceptionHandler.Handle(e);
                throw;
            }
            finally
            {
                if (item != null)
                {
                    if (item is AppointmentOccurrence)
                    {
                        var occurrence = (AppointmentOccurrence)item;
                        occurrence.DisposeMaster();
                    }
                    item.Dispose();
                }
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Gets an item URI from a given document input content.
        /// </summary>
        /// <param name="inputContent"> Input content</param>
        /// <returns>Item Uri</returns>
        protected ItemUri FetchItemUriFromObject(object inputContent)
        {
            // Accepts either a URI string or a SysUri; any other type, including null, ends in the
            // exception below.
            SysUri uri = inputContent is string ? SysUri.Wrap((string)inputContent) : inputContent as SysUri;
            if (uri == null)
            {
                // When inputContent is null, GetType() throws a NullReferenceException instead of
                // this typed exception.
                throw new OutlookInvalidTypeException("Invalid input content type.").Describe("type", inputContent.GetType());
            }
            return ItemUri.Parse(uri);
        }

        /// <summary>
        /// Fetches an MAPI item.
        /// </summary>
        /// <param name="inputContentFormat">Document's input content format.</param>
        /// <param name="inputContent">The document's input content, as an instance of a class which depends on the
        ///                            content format.</param>
        /// <returns>A fetched item.</returns>
        protected virtual Item FetchItem(DocumentContentFormat inputContentFormat, object inputContent)
        {
            if (!inputContentFormat.Equals(OutlookPlugin.ContentFormatMapi))
            {
                throw new NotSupportedException().Describe("Unsupported input format.", "Content format", inputContentFormat.ToString());
            }

            ItemUri uri = FetchItemUriFromObject(inputContent);
            Item item = Session.GetItem(uri);
            // A sub-document URI must resolve to an appointment occurrence; any other item cannot
            // serve it.
            if (item != null && uri is ISubDocumentUri)
            {
                var appointmentMaster = item as AppointmentMaster;
                var appointmentOccurrenceUri = uri as AppointmentOccurrenceUri;
                if (appointmentOccurrenceUri != null && appointmentMaster != null)
                {
                    // The returned occurrence holds the master, which callers release through
                    // DisposeMaster.
                    return appointmentMaster.GetAppointmentOccurrence(appointmentOccurrenceUri.AppointmentOccurrenceId);
                }

                String itemType = item.GetType().FullName;
                // The type name is read before disposing so the exception can still describe the
                // item.
                item.Dispose();
                throw new OutlookObjectNotFoundException("Could not fetch item's sub-document.")
                    .Describe("Item type", itemType).Describe("Uri", uri);
            }

            return item;
        }

        #endregion
    }
}
