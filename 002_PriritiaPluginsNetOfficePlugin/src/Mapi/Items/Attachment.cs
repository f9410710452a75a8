/*
 * Presents one Outlook attachment of a parent mail item as an indexable sub-document. Most
 * attachment facts, such as extension, hidden flag, rendering position, flags and attach method,
 * are read as raw MAPI properties through a PropertyAccessor that is disposed in a finally block
 * after each read. The PushInto overloads copy metadata into document info and property lists, and
 * ProvideContent hands out content as a URI, a stream or an OLE storage, depending on the
 * requested format and the attach method. COMExceptions go first to MapiExceptionHandler.Handle:
 * when it returns true they are rethrown, otherwise they are logged, mapped to a default, or
 * wrapped in OutlookMapiException. Store, folder, date, display location and body format all come
 * from the parent item.
 */
using System;
using System.Runtime.InteropServices;
using Priritia.Common.Definitions.Fields;
using Priritia.Common.Definitions.Fields.Types;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Definitions.Uri;
using Priritia.Plugins.CommonPlugin;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using Priritia.Common.Library;
using Priritia.Common.Library.Exception;
using Priritia.Common.Library.System.Strings;
using Priritia.Common.Library.COM;
using Priritia.Common.Logging;
using Interop.IndexingPlugins;
using System.IO;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
	/// <summary>
	/// Attachment sub-document with no item wrapper of its own, since ItemWrapper returns null;
	/// every COM call goes through the Item property and every container fact comes from the parent
	/// item.
	/// </summary>
	public class Attachment : Item, ISubDocument
	{
		/// <summary>
		/// Typed NetOffice view over a raw COM attachment; the constructor casts its argument to
		/// NetOffice.COMObject, so any other object type fails with InvalidCastException.
		/// </summary>
		public class AttachmentItemWrapper : NetOffice.OutlookApi.Attachment
		{
			public AttachmentItemWrapper(object item) : base((NetOffice.COMObject)item) { }
		}

        #region Constants

        /// <summary>
        /// From MAPIX.H
        /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/mapi/mapi/attachment_flags.asp
        /// </summary>
        private const long ATT_MHTML_REF = 0x00000004;

        /// <summary>
        /// From MAPIDEFS.H
        /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/mapi/mapi/ident_PR_ATTACH_METHOD_canon.asp?frame=true" 
        /// </summary>
        private const long NO_ATTACHMENT = 0;
        /// <summary>
        /// Values of PR_ATTACH_METHOD. ContentType maps the three by-reference values to
        /// StreamByRef and each remaining value to its own SubDocContentType.
        /// </summary>
        private const long ATTACH_BY_REF_ONLY = 4;
        private const long ATTACH_BY_REF_RESOLVE = 3;
        private const long ATTACH_BY_REFERENCE = 2;
        private const long ATTACH_BY_VALUE = 1;
        private const long ATTACH_EMBEDDED_MSG = 5;
        private const long ATTACH_OLE = 6;

        #endregion

        /// <summary>
        /// Result of ContentType. ProvideContent serves MapiItem attachments differently from all
        /// other kinds.
        /// </summary>
        public enum SubDocContentType
        {
            MapiItem,
            StreamByRef,
            StreamByValue,
            Ole,
            Other
        }

        /// <summary>
        /// Set only in the constructor; Dispose releases it.
        /// </summary>
        protected AttachmentItemWrapper Item { get; private set; }

        /// <summary>
        /// Owning message, used for the attachment URI, display location, date, body format and
        /// logging context.
        /// </summary>
        private readonly Item m_parentItem;

        protected override IItemWrapper ItemWrapper { get { return null; } }



        /// <summary>
        /// Wraps the given COM object at once; parentItem is kept as is and later dereferenced
        /// without null checks.
        /// </summary>
        protected internal Attachment(NetOffice.COMObject item, Item parentItem, Session session, StoreId storeId)
            : base(session, storeId)
        {
            Item = new AttachmentItemWrapper(item);

            m_parentItem = parentItem;
        }

		/// <summary>
		/// Overriding Disposable Dispose() behavior
		/// </summary>
		/// <param name="disposing">Indicates whether this called in thread-safe way or not</param>
        public override void Dispose(bool disposing)
		{
			// Releases only the attachment wrapper; the parent item is not disposed here.
			if (disposing && Item != null)
			{
                Item.Dispose();
			}
		}

        /// <summary>
        /// Sets the document content type to the attachment's extension when one is readable; a
        /// null extension leaves the content type as it was.
        /// </summary>
        public override void PushInto(IDocumentInfo documentInfo)
        {
            switch (Item.Type)
            {
                case NetOffice.OutlookApi.Enums.OlAttachmentType.olEmbeddeditem:
                    try
                    {
                        string ext = Extension;
                        if (ext != null)
                        {
                            documentInfo.ContentType = ext;
                        }
                    }
                    catch (COMException e)
                    {
                        // Extension already turns COMExceptions the handler declines into
                        // OutlookMapiException, which this catch does not take, so the only ones
                        // that arrive here are those the handler rethrew, and they are offered to
                        // it again. If it declines this time, the error is logged and no content
                        // type is set.
                        if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                        {
                            throw;
                        }
                        e.Handle(Logger.Level.ERROR, "Could not retrieve content type for attachment.", LoggingProperties);
                    }
                    break;
                // Non-embedded attachments take the same steps as embedded items.
                default:
                    try
                    {
                        string ext = Extension;
                        if (ext != null)
                        {
                            documentInfo.ContentType = ext;
                        }
                    }
                    catch (COMException e)
                    {
                        if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                        {
                            throw;
                        }
                        e.Handle(Logger.Level.ERROR, "Could not retrieve content type for attachment.", LoggingProperties);
                    }
                    break;
            }
        }

        /// <summary>
        /// An attachment has no nested attachments at this level, so an empty collection is
        /// returned.
        /// </summary>
        protected internal override Attachments GetAttachments()
        {
            return new Attachments();
        }

        protected override NetOffice.OutlookApi.Attachment GetInternalAttachment(AttachmentId attachmentId)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Fills the output property list. Each value is passed as a lazy getter to
        /// SafeAddProperty, and the inner try blocks keep a failing file name or extension read
        /// from skipping the properties that follow.
        /// </summary>
        public override void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            try
            {
                try
                {
                    // FileName is read once for this test and again inside each getter; an
                    // exception here skips all three name-based properties.
                    if (!string.IsNullOrEmpty(Item.FileName))
                    {
                        outputProperties.SafeAddProperty("title", () => Item.FileName, () => LoggingProperties);
			            outputProperties.SafeAddProperty("subject", () => Item.FileName, () => LoggingProperties);
			            outputProperties.SafeAddProperty("filename", () => Item.FileName, () => LoggingProperties);
                    }
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    e.Handle(Logger.Level.ERROR, "Failed to add some properties.", LoggingProperties);
                }
                // Display location and location are both derived from the parent message, through
                // DisplayLocation.
                outputProperties.SafeAddProperty("displaylocation", () => DisplayLocation, () => LoggingProperties);
                outputProperties.SafeAddProperty("location", () => Location, () => LoggingProperties);
                outputProperties.SafeAddProperty("displayname", () => Item.DisplayName, () => LoggingProperties);

                try
                {
                    // Extension is read here for the test and once more inside the getter, which
                    // means two property reads.
                    if (!string.IsNullOrEmpty(Extension))
                    {
                        outputProperties.SafeAddProperty("extension", () => Extension, () => LoggingProperties);
                    }
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    e.Handle(Logger.Level.ERROR, "Failed to add some properties.", LoggingProperties);
                }

                // The format list depends on ContentType, which throws for an unknown or
                // unreadable attach method.
                outputProperties.SafeAddProperty("sys_subdocumentcontentformat", () => ContentFormats.ToString(), () => LoggingProperties);
                outputProperties.SafeAddProperty("offline", () => false, () => LoggingProperties);
                outputProperties.SafeAddProperty("isattachment", () => true, () => LoggingProperties);

                // The date is the parent message's display date, not a value taken from the
                // attachment.
                outputProperties.SafeAddProperty("date", () => m_parentItem.DisplayDate, () => LoggingProperties);
                outputProperties.SafeAddProperty("size", () => Item.Size, () => LoggingProperties);
            }
            catch (COMException err)
            {
                if (MapiExceptionHandler.Handle(err, null, LoggingProperties))
                {
                    throw;
                }
                err.Handle(Logger.Level.ERROR, "Failed to add some properties.", LoggingProperties);
            }
        }

        /// <summary>
        /// Return a stream whose content is the attachment.
        /// </summary>
        /// <returns>Attachment stream.</returns>
        public override Stream ContentStream()
        {
            // GetTempFileName creates an empty file with a unique name; SaveAsFile then writes the
            // attachment over it.
            string tempFile = Path.GetTempFileName();
            
            try
            {
                Item.SaveAsFile(tempFile);
            }
            catch
            {
                // On any failure the temporary file is deleted before the exception propagates, so
                // no empty file is left behind.
                File.Delete(tempFile);
                throw;
            }

            // Ownership of the temporary file passes to the returned TempFileStream.
            return new TempFileStream(tempFile);
        }

        /// <summary>
        /// Writes the attachment straight to the caller's path, with no exception mapping.
        /// </summary>
        public void SaveAsFile(string filePath)
        {
            Item.SaveAsFile(filePath);
        }

        /// <summary>
        /// Writing content into a caller stream is not offered for attachments; every output type
        /// throws.
        /// </summary>
        public override void PushInto(Stream outputContentStream, DocumentContentType outputType)
        {
            throw new System.NotSupportedException().Describe("Unknown output content type.", "type", outputType, true);
        }

        /// <summary>
        /// Get the provided content.
        /// </summary>
        /// <param name="requestedFormat">The requested content format</param>
        /// <returns>The corresponding provided content</returns>
        public object ProvideContent(DocumentContentFormat requestedFormat)
        {
            // The MAPI format is checked before the attach method, so any kind of attachment can
            // yield its URI. The URI uses the same Index and Filename pair as SubDocumentId.
            if (OutlookPlugin.ContentFormatMapi.Equals(requestedFormat))
            {
                AttachmentUri uri = new AttachmentUri(m_parentItem.StoreId,
                                                      m_parentItem.ParentFolder.FolderUri.FolderIds,
                                                      m_parentItem.ItemId,
                                                      new AttachmentId(Item.Index, Filename));

                return uri;
            }

            // Embedded messages support only Stream, served by saving to a temporary file. The
            // Storage format and all other formats throw.
            if (ContentType == SubDocContentType.MapiItem)
            {
                if (DocumentContentFormat.Stream.Equals(requestedFormat))
                {
                    return ComStream.Wrap(this.ContentStream());
                }

                throw new OutlookInvalidTypeException("Unsupported content format.").Describe("Format", requestedFormat, true).Describe(LoggingProperties, false);
            }
            else
            {
                // For other attachments, Stream reads PR_ATTACH_DATA_BIN directly. A COM IStream
                // is returned as is, a byte array is wrapped in a MemoryStream exposed as
                // ComStream, and any other value throws.
                if (DocumentContentFormat.Stream.Equals(requestedFormat))
                {
                    NetOffice.OutlookApi.PropertyAccessor pa = null;

                    try
                    {
                        pa = Item.PropertyAccessor;

                        const string PR_ATTACH_DATA_BIN = "http://schemas.microsoft.com/mapi/proptag/0x37010102";
                        object data = pa.GetProperty(PR_ATTACH_DATA_BIN);

                        System.Runtime.InteropServices.ComTypes.IStream comStream = data as System.Runtime.InteropServices.ComTypes.IStream;

                        if (comStream != null)
                        {
                            return comStream;
                        }

                        byte[] bytes = data as byte[];

                        if (bytes != null)
                        {
                            return new ComStream(new MemoryStream(bytes));
                        }

                        // This exception is not a COMException, so it passes the catch below
                        // unchanged while the finally block still disposes the accessor.
                        throw new OutlookMapiException("Could not retrieve attachment COM IStream binary data.").Describe("Type", null == data ? "null" : data.GetType().ToString(), true);
                    }
                    catch (COMException err)
                    {
                        // Here COM failures are wrapped without consulting MapiExceptionHandler,
                        // unlike in the property getters.
                        throw new OutlookMapiException(err).Describe(LoggingProperties, false);
                    }
                    finally
                    {
                        if (pa != null) { pa.Dispose(); }
                    }
                }

                // Storage reads PR_ATTACH_STORAGE and returns the COM object unchanged; a null
                // value throws instead of returning null.
                if (DocumentContentFormat.Storage.Equals(requestedFormat))
                {
                    NetOffice.OutlookApi.PropertyAccessor pa = null; 

                    try
                    {
                        pa = Item.PropertyAccessor;

                        const string PR_ATTACH_STORAGE = "http://schemas.microsoft.com/mapi/proptag/0x3701000D";
                        object data = pa.GetProperty(PR_ATTACH_STORAGE);

                        if (null == data)
                        {
                            throw new OutlookMapiException("Could not retrieve attachment OLE IStorage binary object.");
                        }

                        return data;
                    }
                    catch (COMException err)
                    {
                        throw new OutlookMapiException(err).Describe(LoggingProperties, false);
                    }
                    finally
                    {
                        if (pa != null) { pa.Dispose(); }
                    }
                }
            }

            // Reached for any format other than MAPI, Stream or Storage, and for Storage when the
            // attachment is an embedded message it does not take.
            throw new OutlookInvalidTypeException("Unsupported content format.").Describe("Format", requestedFormat, true).Describe(LoggingProperties, false);
        }




        #region Item overridden properties

        /// <summary>
        /// Return the location of the item in the store structure as string.
        /// </summary>
        public override string Location
        {
            // Returns null when DisplayLocation is null; otherwise returns its string form.
            get
            {
                DisplayString displayLocation = DisplayLocation;

                return (displayLocation != null ? displayLocation.ToString() : null);
            }
        }

        /// <summary>
        /// Return the location of the item in the store structure as a DisplayString.
        /// </summary>
        public override DisplayString DisplayLocation
        {
            // Combines the parent's location with the parent's display name, so the attachment is
            // placed under its message. When the parent has no location, the result is null.
            get
            {
                try
                {
                    DisplayString displayLocation = m_parentItem.DisplayLocation;

                    if (null == displayLocation)
                    {
                        return null;
                    }

                    return displayLocation.Combine(m_parentItem.DisplayName);
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(e).Describe(LoggingProperties, false);
                }
            }
        }

        /// <summary>
        /// Built anew on each call. It gathers folder and store context, and on the listed
        /// exception types reading them leaves that part out, so building log context does not
        /// itself throw.
        /// </summary>
        public override LoggingProperties LoggingProperties
        {
            get
            {
                LoggingProperties properties = new LoggingProperties();

                Folder parentFolder = null;
                Store store = null;

                try
                {
                    // Both COMException and OutlookMapiException from the folder lookup are
                    // ignored; for the store only COMException is ignored.
                    parentFolder = m_parentItem.ParentFolder;
                }
                catch (COMException)
                {
                }
                catch (OutlookMapiException)
                {
                }

                try
                {
                    store = Store;
                }
                catch (COMException)
                {
                }

                if (parentFolder != null)
                {
                    properties.Add(parentFolder.LoggingProperties, false);
                }
                if (store != null)
                {
                    properties.Add(store.LoggingProperties, false);
                }
                // Checked before Type is added, so "Unknown" marks only the case where neither
                // folder nor store context could be read.
                if (properties.Count == 0)
                {
                    properties.Add("Item", "Unknown");
                }

                // Type is always present and holds the runtime class name.
                properties.Add("Type", GetType().Name);

                return properties;
            }
        }

        /// <summary>
        /// Returns the file extension of the attachment.
        /// </summary>
        public string Extension
        {
            // Returns PR_ATTACH_EXTENSION as a string; a missing or non-string value gives null.
            // COM failures are rethrown or wrapped and never give null.
            get
            {
                NetOffice.OutlookApi.PropertyAccessor pa = null;

                try
                {
                    pa = Item.PropertyAccessor;
                    const string PR_ATTACH_EXTENSION = @"http://schemas.microsoft.com/mapi/proptag/0x3703001F";

                    return pa.GetProperty(PR_ATTACH_EXTENSION) as string;
                }
                catch (COMException err)
                {
                    if (MapiExceptionHandler.Handle(err, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(err).Describe(LoggingProperties, false);
                }
                finally
                {
                    if (pa != null) { pa.Dispose(); }
                }
            }
        }

        #endregion

        #region Attachment properties


		/// <summary>
        /// A Boolean value that is true when an attachment is hidden from the attachment list displayed 
        /// by Microsoft Exchange clients. Clients hide attachments when those attachments contain data that the 
        /// client displays to users in another way in the conversation. For example, attachments which contain MIME-encoded 
        /// messages that are used only for reference purposes and have no value to users can be flagged as hidden. 
        /// Another example are attachments that an Exchange client uses to display attached graphics to users when 
        /// those graphics are embedded in the message body.
        /// </summary>
        public bool IsHidden
		{
			// A missing property, or a COM failure the handler declines, counts as not hidden.
			get
			{
                NetOffice.OutlookApi.PropertyAccessor pa = null;
                
                try
                {
					pa = Item.PropertyAccessor;
                    const string PR_ATTACHMENT_HIDDEN = @"http://schemas.microsoft.com/mapi/proptag/0x7FFE000B";
                    object o = pa.GetProperty(PR_ATTACHMENT_HIDDEN);
					
					return (null != o ? (bool) o : false);
				}
                catch (COMException err)
                {
                    if (MapiExceptionHandler.Handle(err, null, LoggingProperties))
                    {
                        throw;
                    }
					return false;
				}
                finally
                {
                    if (pa != null) { pa.Dispose(); }
                }
			}
		}

		/// <summary>
        /// A Boolean value that is true when this attachment is stored in the message body. 
        /// An embedded non-plain text message body or an ActiveX object can be stored as an attachment. 
        /// Setting this property to true causes the object to be hidden in the attachment list and 
        /// cause the object to be rendered in the message body where RenderingPosition indicates.
        /// </summary>
        public bool IsInMessageBody
		{
			// The rule depends on the parent's body format. Plain text is never inline. Rich text
			// needs a rendering position and an OLE attachment type, so a position of 120 on an
			// OLE attachment gives true, and -1 gives false. HTML needs the ATT_MHTML_REF bit:
			// flags 4 give 4 & 4 = 4, so true, and flags 0 give false.
			get
			{
				try
				{
					switch (m_parentItem.BodyFormat)
					{
						case NetOffice.OutlookApi.Enums.OlBodyFormat.olFormatPlain:
							return false;
					
						case NetOffice.OutlookApi.Enums.OlBodyFormat.olFormatRichText:
						    return (RenderingPosition >= 0 && Item.Type == NetOffice.OutlookApi.Enums.OlAttachmentType.olOLE);

						case NetOffice.OutlookApi.Enums.OlBodyFormat.olFormatHTML:
						    // The MHTML reference bit is tested among the other flags; a missing or
						    // unreadable value (-1) counts as no flags, so not inline.
						    return ((Math.Max(AttachmentFlags, 0) & ATT_MHTML_REF) != 0);

					    // Try POM twice, first RTF then HTML
					    case NetOffice.OutlookApi.Enums.OlBodyFormat.olFormatUnspecified:
                            // With an unspecified format, the rendering position picks the test. A
                            // position of 0 or more applies the rich-text OLE check; -1 falls back
                            // to the HTML flag check.
                            return (RenderingPosition >= 0 ? (Item.Type == NetOffice.OutlookApi.Enums.OlAttachmentType.olOLE) : ((Math.Max(AttachmentFlags, 0) & ATT_MHTML_REF) != 0));
						
						default:
							// Any body format outside the four handled values throws instead of
							// guessing.
							throw new OutlookMapiException("Invalid message body format.").Describe(LoggingProperties, false).Describe("BodyFormat", m_parentItem.BodyFormat, true);
					}
                }
                catch (COMException err)
                {
                    if (MapiExceptionHandler.Handle(err, null, LoggingProperties))
                    {
                        throw;
                    }
                    throw new OutlookMapiException(err).Describe(LoggingProperties, false);
                }
            }
		}

        /// <summary>
        /// Specifies the character position of the attached file within the message body.
        /// The start character position of an attached email message or an OLE attachment modified by a reader 
        /// who understands RenderedCharacterPosition. When an attachment is stored in the message body, 
        /// they accommodate Yomi text. To find the start character position, any character more than 0xA5 is treated as a Kanji character.
        /// If a message has not been rendered, this property is set to -1 (MSGEDK_CHARACTER_NOT_RENDERED).
        /// </summary>
        public long RenderingPosition
        {
			// Returns -1 when the property is missing or a COM failure is declined by the handler.
			// IsInMessageBody treats any negative value as not rendered.
			get
			{
                NetOffice.OutlookApi.PropertyAccessor pa = null;

                try
				{
					pa = Item.PropertyAccessor;
					const string PR_RENDERING_POSITION = @"http://schemas.microsoft.com/mapi/proptag/0x370B0003";
					object o = pa.GetProperty(PR_RENDERING_POSITION);

					// Convert.ToInt64 accepts whatever numeric type the accessor returns.
					return (null != o ? Convert.ToInt64(o) : -1);
				}
                catch (COMException err)
                {
                    if (MapiExceptionHandler.Handle(err, null, LoggingProperties))
                    {
                        throw;
                    }
					return -1;
				}
				finally
                {
                    if (pa != null) { pa.Dispose(); }
                }
            }
        }

		/// <summary>
        /// the attachment flags of the attachment that may 
        /// enable the attachment to 
        /// support a message body format.
        /// </summary>
		public long AttachmentFlags
		{
			// Returns -1 for a missing property or a declined COM failure, as RenderingPosition
			// does; callers clamp it with Math.Max before masking.
			get
			{
                NetOffice.OutlookApi.PropertyAccessor pa = null;

                try
                {
					pa = Item.PropertyAccessor;
                    const string PR_ATTACH_FLAGS = @"http://schemas.microsoft.com/mapi/proptag/0x37140003";
                    object o = pa.GetProperty(PR_ATTACH_FLAGS);

					// A missing property yields -1, which callers take as no flags.
					return (null != o ? Convert.ToInt64(o) : -1);
				}
                catch (COMException err)
                {
                    if (MapiExceptionHandler.Handle(err, null, LoggingProperties))
                    {
                        throw;
                    }
					return -1;
				}
                finally
                {
                    if (pa != null) { pa.Dispose(); }
                }
            }
		}

		/// <summary>
        /// The content type or method used for storing and retrieving the attachment.
        /// </summary>
        public SubDocContentType ContentType
        {
            // Reads the attach method and maps it. For example, a value of 3
            // (ATTACH_BY_REF_RESOLVE) gives StreamByRef.
            get
            {
                long attachMethod;
                
                NetOffice.OutlookApi.PropertyAccessor pa = null;

                try
                {
                    pa = Item.PropertyAccessor;
					const string PR_ATTACH_METHOD = @"http://schemas.microsoft.com/mapi/proptag/0x37050003";
                    object o = pa.GetProperty(PR_ATTACH_METHOD);

					attachMethod = (null != o ? Convert.ToInt64 (o) : -1);
				}
                catch (COMException err)
                {
					if (MapiExceptionHandler.Handle(err, null, LoggingProperties))
                    {
						throw;
					}
					// A declined COM failure sets -1, which no case matches, so it ends in the
					// invalid-content-type exception below; a missing property ends the same way.
					attachMethod = -1;
				}
                finally
                {
                    if (pa != null) { pa.Dispose(); }
                }
				
				switch (attachMethod)
                {
					case NO_ATTACHMENT:
						return SubDocContentType.Other;
					
					case ATTACH_BY_VALUE:
						return SubDocContentType.StreamByValue;
					
					case ATTACH_OLE:
						return SubDocContentType.Ole;

					case ATTACH_BY_REFERENCE:
					case ATTACH_BY_REF_RESOLVE:
					case ATTACH_BY_REF_ONLY:
						return SubDocContentType.StreamByRef;

					case ATTACH_EMBEDDED_MSG:
						return SubDocContentType.MapiItem;

					default:
						// The value that could not be mapped is attached to the exception for
						// diagnosis.
						throw new OutlookMapiException("Invalid attachment content type.").Describe(LoggingProperties, false).Describe("ContentType", attachMethod, true);
				}
            }
		}

		/// <summary>
		/// Filename of this attachment
		/// </summary>
        public string Filename
        {
            // COM failures the handler declines are rethrown as OutlookMapiException, never as a
            // null result.
            get
            {
                try
                {
                    return Item.FileName;
                }
                catch (COMException err)
                {
                    if (MapiExceptionHandler.Handle(err, null, LoggingProperties))
                    { 
                        throw; 
                    }
                    throw new OutlookMapiException(err).Describe("Could not get filename.", LoggingProperties, false);
                }
            }
		}

        /// <summary>
        /// Returns the attachment's display name as is.
        /// </summary>
        public string EntryId
        {
            get
            {
                return Item.DisplayName;
            }
        }

        /// <summary>
        /// MAPI and Stream are always listed, and Storage is added for every kind except embedded
        /// messages. For example, a by-value file lists three formats and an embedded message lists
        /// two.
        /// </summary>
        public DocumentContentFormatList ContentFormats
        {
            get
            {
                DocumentContentFormatList formats = new DocumentContentFormatList()
                {
                    OutlookPlugin.ContentFormatMapi,
                    DocumentContentFormat.Stream
                };

                if (ContentType != SubDocContentType.MapiItem)
                {
                    formats.Add(DocumentContentFormat.Storage);
                }

                return formats;
            }
        }

        /// <summary>
        /// Built fresh from the attachment Index and Filename on each call. Filename can throw
        /// OutlookMapiException.
        /// </summary>
        public ISubDocumentId SubDocumentId
        {
            get
            {
                return new AttachmentId(Item.Index, Filename);
            }
        }

        #endregion
    }
}
