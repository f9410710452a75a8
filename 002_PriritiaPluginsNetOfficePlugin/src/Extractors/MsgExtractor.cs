using System;
using System.IO;

using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Definitions.Uri;

using Priritia.Common.Library.Exception;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.System.Strings;

using Priritia.Common.Logging;


using Priritia.Plugins.CommonPlugin;
using static Priritia.Plugins.CommonPlugin.Plugin;
using Priritia.Plugins.NetOfficePlugin.Mapi;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using System.Collections.Generic;

using Priritia.Plugins.NetOfficePlugin.Mapi.Items;

namespace Priritia.Plugins.NetOfficePlugin.Extractors
{ 
    /// <summary>
    /// Msg file extractor.
    /// </summary>
    public class MsgExtractor : OutlookExtractor
    {
        #region Internal static methods

        /// <summary>
        /// Gets this extractor's input content types.
        /// </summary>
        internal static DocumentContentTypeList InputContentTypes
        {
            // Only saved message files are accepted as input.
            get { return new DocumentContentTypeList(OutlookPlugin.InputContentTypes.Msg); }
        }

        /// <summary>
        /// Gets this extractor's input content formats.
        /// </summary>
        internal static new DocumentContentFormatList InputContentFormats
        {
            // This hides the base list so that plain file names are accepted here in addition to
            // Mapi URIs.
            get { return new DocumentContentFormatList(OutlookPlugin.ContentFormatMapi, DocumentContentFormat.Filename); }
        }


        /// <summary>
        /// Pushes a descriptor of this extractor into a given list.
        /// </summary>
        /// <param name="extractors">List to push descriptor into.</param>
        internal static void PushInto(IList<ExtractorDescriptor> extractors)
        {
            // Create is stored as the factory, so the host builds a new MsgExtractor for each
            // instance it needs.
            extractors.Add(new ExtractorDescriptor(InputContentTypes, OutputContentTypes, InputContentFormats, Create));
        }

        #endregion

        #region Members

        // Configuration.

        /// <summary>
        /// Configuration.
        /// </summary>
        private static readonly OutlookConfiguration OutlookConfiguration = new OutlookConfiguration();


        /// <summary>
        /// Pairs an item with the temporary file it was opened from, so disposing releases the item
        /// first and then deletes the file.
        /// </summary>
        private class FileItem : IDisposable
        {
            public FileItem(Item item, string tempFileToDelete = null)
            {
                Item = item;
                m_tempFileToDelete = tempFileToDelete;
            }

            public Item Item { get; private set; }

            #region IDisposable Members

            public void Dispose()
            {
                if (Item != null)
                {
                    Item.Dispose();
                    // Clearing the item keeps a repeated Dispose from disposing it twice.
                    Item = null;
                }

                // The file is deleted only after the item is disposed, since the item may still
                // hold it open.
                DeleteTempFile();
            }

            #endregion

            private void DeleteTempFile()
            {
                if (m_tempFileToDelete == null)
                {
                    return;
                }
                try
                {
                    File.Delete(m_tempFileToDelete);
                    // The path is cleared only on success, so a later Dispose retries the deletion
                    // after a failure.
                    m_tempFileToDelete = null;
                }
                catch (Exception e)
                {
                    e.Describe("TempFilePath", m_tempFileToDelete);
                    // A failed delete is logged at Info level and swallowed so it never masks the
                    // extraction result.
                    e.Handle(Logger.Level.Info, "Could not delete closed stream temporary file.");
                }
            }
            private string m_tempFileToDelete;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a Msg extractor.
        /// </summary>
        public MsgExtractor()
        {
        }

        #endregion

        #region OutlookExtractor overrides

        /// <summary>
        /// Gets this extractor's configuration.
        /// </summary>
        internal override OutlookConfiguration Configuration
        {
            // Returns the static configuration shared by all Msg extractor instances, kept apart
            // from the other extractors' settings.
            get { return OutlookConfiguration; }
        }

        #endregion

        #region Static

        /// <summary>
        /// Creates instances of this class.
        /// </summary>
        /// <returns>A new instance of this class.</returns>
        private static Interop.IndexingPlugins.IDocumentExtractor Create()
        {
            return new MsgExtractor();
        }

        #endregion

        #region Overrides
        
        /// <summary>
        /// Checks whether or not an extractor supports a specified input format.
        /// </summary>
        /// <param name="requestedFormat">A requested input format.</param>
        /// <returns><see langword="true"/> if <paramref name="requestedFormat"/> is in <see cref="InputContentFormats"/>,
        ///          <see langword="false"/> otherwise.</returns>
        protected override bool IsSupportedFormat(DocumentContentFormat requestedFormat)
        {
            // Uses this class's list, so both Mapi and file name inputs are accepted.
            return InputContentFormats.Contains(requestedFormat);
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
            // Input: .msg or attachment.

            FileItem fileItem = null; // Msg item

            try
            {
                fileItem = FetchFileItem(inputContentFormat, inputContent);

                if (fileItem == null)
                {
                    throw new OutlookObjectNotFoundException("Could not open Msg FileItem.");
                }

                // FileItem allows a null item, for example when the session returns nothing for
                // the path.
                Item item = fileItem.Item;

                if (item == null)
                {
                    throw new OutlookObjectNotFoundException("Msg FileItem has no Item.");
                }

                if (outputProperties != null)
                {
                    item.PushInto(outputProperties, true);
                }

                // Unlike the base class, there is no header-only check, so content and
                // sub-documents are always attempted.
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
                // The fallback to the URI also covers a FileItem that exists but holds no item.
                if (fileItem != null && fileItem.Item != null)
                {
                    e.Describe(fileItem.Item.LoggingProperties);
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
                if (fileItem != null)
                {
                    // The master must be released before fileItem.Dispose clears Item, after which
                    // the occurrence can no longer be reached.
                    if (fileItem.Item is AppointmentOccurrence)
                    {
                        var occurrence = (AppointmentOccurrence) fileItem.Item;
                        occurrence.DisposeMaster();
                    }
                    fileItem.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Gets sub-documents' content formats.
        /// </summary>
        /// <param name="subDocumentId">Sub-document's identifier.</param>
        /// <param name="parentDocumentContentFormat">Parent document's content format.</param>
        /// <param name="parentDocumentContent">The parent document's content, as an instance of a class which depends
        ///                                     on its content format.</param>
        /// <returns>List containing available sub-documents' content formats.</returns>
        protected override DocumentContentFormatList InternalGetSubDocumentContentFormats(ISubDocumentId subDocumentId,
            DocumentContentFormat parentDocumentContentFormat, object parentDocumentContent)
        {
            FileItem fileItem = null;

            try
            {
                fileItem = FetchFileItem(parentDocumentContentFormat, parentDocumentContent);

                try
                {
                    // FetchFileItem never returns null, but Item may be null; the resulting
                    // exception is reported by the outer catch.
                    return fileItem.Item.GetSubDocumentContentFormats(SubDocumentId.Wrap(subDocumentId));
                }
                catch (Exception e)
                {
                    // The inner catch adds item details only; reporting happens once, in the outer
                    // catch.
                    e.Describe(fileItem.Item.LoggingProperties);
                    throw;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e);
                throw;
            }
            finally
            {
                if (fileItem != null)
                {
                    if (fileItem.Item is AppointmentOccurrence)
                    {
                        var occurrence = (AppointmentOccurrence)fileItem.Item;
                        occurrence.DisposeMaster();
                    }
                    fileItem.Dispose();
                }
            }
        }
        
        #endregion

        #region Utilities

        /// <summary>
        /// Fetches an item.
        /// </summary>
        /// <param name="inputContentFormat">Document's input content format.</param>
        /// <param name="inputContent">The document's input content, as an instance of a class which depends on the
        ///                            content format.</param>
        /// <returns>A fetched item and temporary file (attachments only).</returns>
        private FileItem FetchFileItem(DocumentContentFormat inputContentFormat, object inputContent)
        {
            // A Mapi attachment URI is first turned into a .msg on disk; every other Mapi input
            // falls through to FetchItem.
            if (inputContentFormat.Equals(OutlookPlugin.ContentFormatMapi))
            {
                var attachmentUri = FetchItemUriFromObject(inputContent) as AttachmentUri;
                if (attachmentUri != null)
                {
                    // Copy attachment's contents in a temporary file using Mapi.

                    using (Item parentItem = Session.GetItem(attachmentUri))
                    {
                        // If the parent item is missing, the code falls through to FetchItem with
                        // the same attachment URI.
                        if (parentItem != null)
                        {
                            using (Attachment attachment = parentItem.GetAttachment(attachmentUri.AttachmentId))
                            {
                                // A random name keeps concurrent extractions from colliding, and
                                // the attachment's extension is kept so the saved file is
                                // recognised as a message.
                                String tempFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() +
                                                                                       attachment.Extension);
                                attachment.SaveAsFile(tempFilePath);
                                // The temporary path travels with the item so it is deleted when
                                // the FileItem is disposed.
                                try
                                {
                                    return new FileItem(Session.GetItem(tempFilePath), tempFilePath);
                                }
                                catch
                                {
                                    File.Delete(tempFilePath);
                                    throw;
                                }
                            }
                        }
                    }
                }
            }

            if (inputContentFormat.Equals(DocumentContentFormat.Filename))
            {
                String path = inputContent as String;
                // No temporary path is given, so the user's own file is never deleted.
                return new FileItem(Session.GetItem(path));
            }

            return new FileItem(FetchItem(inputContentFormat, inputContent));
        }

        #endregion
    }
}
