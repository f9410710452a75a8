/*
 * Wraps an Outlook post item for the plugin's item model. The constructor wraps the COM object in
 * a PostItemWrapper, and the actions forward to it, passing a COMException to
 * MapiExceptionHandler, which either rethrows it or lets it be wrapped in OutlookMapiException.
 * Forward yields a Mail. PushInto adds a fixed contact-class value when extracting, and writes the
 * body as UTF-16 plain text or as UTF-8 HTML with the body tag's onload attribute removed; two
 * other output types are refused and the rest go to the base class. Attachments are read from the
 * post's own Attachments collection.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Priritia.Common.Definitions.Fields.Types;
using Priritia.Common.Library;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.Exception;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Plugins.NetOfficePlugin.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    /// <summary>
    /// Implements the mail source-item interface on top of the shared Item base.
    /// </summary>
    internal class Post : Item, IMailSourceItem
    {
        #region NetOffice stuff

        /// <summary>
        /// Extends NetOffice's PostItem so the base Item class can read through the IItemWrapper
        /// interface.
        /// </summary>
        public class PostItemWrapper : PostItem, IItemWrapper
        {
            public PostItemWrapper(object item)
                : base((NetOffice.COMObject)item)
            {
            }
        }

        /// <summary>
        /// Hides the base Item with the post-specific wrapper; set only by the constructor.
        /// </summary>
        protected internal new PostItemWrapper Item { get; private set; }

        #endregion

        protected internal Post(NetOffice.COMObject item, Session session, StoreId storeId)
            : base(session, storeId)
        {
            Item = new PostItemWrapper(item);
        }

        protected override IItemWrapper ItemWrapper
        {
            get { return Item; }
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
                // Forwarding a post yields a Mail, not another Post.
                return new Mail(Item.Forward(), Session, StoreId);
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
                // Returns the raw result of the COM Move call without wrapping it.
                return Item.Move(destFldr.MapiFolder);
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    throw;

                throw new OutlookMapiException(e).Describe(LoggingProperties);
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

        public override void Delete()
        {
            try
            {
                Item.Delete();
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
            // GetTempFileName creates an empty file, so it is deleted and the error rethrown if
            // SaveAs fails; on success TempFileStream receives the path.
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
            return new TempFileStream(tmpFile);
        }

        public override void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            // Runs outside the try block, so a COMException from the base is not caught here.
            base.PushInto(outputProperties, extractionElseSource);

            try
            {
                if (extractionElseSource)
                {
                    // Added only for extraction, with the constant value 1.
                    outputProperties.SafeAddProperty("internal_contactclass", () => 1, () => LoggingProperties);
                }
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    throw;

                e.Handle(Common.Logging.Logger.Level.Warning, "Failed to add some properties.", LoggingProperties);                
            }
        }

        public override void PushInto(Interop.IndexingPlugins.IDocumentInfo documentInfo)
        {
            base.PushInto(documentInfo);
        }

        public override void PushInto(Stream outputContentStream, Common.Definitions.SearchPlatform.DocumentContentType outputType)
        {
            if (outputType == OutlookPlugin.OutputContentTypes.TextPlain)
            {
                // The writer is flushed but not disposed, because disposing it would also close
                // the caller's stream.
                var txtStream = new StreamWriter(outputContentStream, Encoding.Unicode);
                txtStream.Write(Item.Body);
                txtStream.Flush();
            }
            else if (outputType == OutlookPlugin.OutputContentTypes.TextHtml)
            {
                // HTML is written as UTF-8 after removing the body tag's onload attribute.
                var outputStream = new StreamWriter(outputContentStream, Encoding.UTF8);
                outputStream.Write(RemoveOnLoadTagFromHtmlBody(Item.HTMLBody));
                outputStream.Flush();
            }
            else if (outputType == OutlookPlugin.OutputContentTypes.OutlookHtml ||
                     outputType == OutlookPlugin.OutputContentTypes.MessageRfc822)
            {
                // Outlook HTML and RFC 822 output throw NotSupportedException instead of falling
                // back to the base class.
                throw new NotSupportedException().Describe("Unsupported output content type.", "type", outputType, true);
            }
            else
            {
                base.PushInto(outputContentStream, outputType);
            }
        }

        protected internal override Attachments GetAttachments()
        {
            try
            {
                return new Attachments(Item.Attachments, this);
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    throw;

                throw new OutlookMapiException(e).Describe(LoggingProperties);
            }
        }

        protected override NetOffice.OutlookApi.Attachment GetInternalAttachment(AttachmentId attachmentId)
        {
            try
            {
                // The attachment id's Index is passed unchanged as the key into the Outlook
                // Attachments collection.
                return Item.Attachments[attachmentId.Index];
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    throw;

                throw new OutlookMapiException(e).Describe(LoggingProperties);
            }
        }

        /// <summary>
        /// Strips the onload attribute of the body tag. If there is no body tag, no onload inside
        /// it or no closing quote, the input is returned unchanged.
        /// </summary>
        private string RemoveOnLoadTagFromHtmlBody(string htmlBody)
        {
            // For "<BODY x=1 onLoad=\"f()\">" the search finds "<BODY" at 0 and the closing quote
            // at 19, so "onLoad=\"f()\"" is removed, leaving "<BODY x=1 >".
            var startOfBodyTag = htmlBody.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
            if (startOfBodyTag < 0)
                return htmlBody;

            // The search starts just past "<body" and is case-insensitive; an onload past the end
            // of the body tag is not the body's.
            var endOfBodyTag = htmlBody.IndexOf(">", startOfBodyTag, StringComparison.Ordinal);
            var startOfOnloadTag = htmlBody.IndexOf("onload=\"", startOfBodyTag + "<body".Length, StringComparison.OrdinalIgnoreCase);
            // With no ">" after the body tag, endOfBodyTag is -1, so any onload found counts as
            // outside the tag and the input is returned unchanged.
            if (startOfOnloadTag < 0 || startOfOnloadTag > endOfBodyTag)
                return htmlBody;

            // The closing quote is searched from just past the opening quote, so an empty value
            // onload="" is also found and removed.
            var endOfOnloadTag = htmlBody.IndexOf("\"", startOfOnloadTag + "onload=\"".Length, StringComparison.Ordinal);
            if (endOfOnloadTag < 0)
                return htmlBody;
            // The length counts from the start of onload through the closing quote inclusive;
            // onload at 10 and the quote at 24 remove 15 characters.
            return htmlBody.Remove(startOfOnloadTag, endOfOnloadTag - startOfOnloadTag + 1);
        }
    }
}
