using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Priritia.Common.Library;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using Priritia.Common.Definitions.SearchPlatform;
using Interop.IndexingPlugins;
using NetOffice;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    /// <summary>
    /// Provides access to Outlook mails embedded in an email client.
    /// </summary>
    internal class Mail : Envelope, IMailSourceItem
    {
        #region Nested types

        /// <summary>
        /// The item wrapper
        /// </summary>
        public class MailItemWrapper : NetOffice.OutlookApi.MailItem, IEnvelopeWrapper
        {
            /// <summary>
            /// The explicit IEnvelopeWrapper and IItemWrapper members below forward to the MailItem
            /// members of the same name.
            /// </summary>
            public MailItemWrapper(object item) : base((COMObject)item)
            {
            }

            string IEnvelopeWrapper.To => To;

            string IEnvelopeWrapper.CC => CC;

            string IEnvelopeWrapper.BCC => BCC;

            OlFlagStatus IEnvelopeWrapper.FlagStatus => FlagStatus;

            string IEnvelopeWrapper.ConversationTopic => ConversationTopic;

            string IEnvelopeWrapper.Body => Body;

            NetOffice.OutlookApi.Attachments IEnvelopeWrapper.Attachments => Attachments;

            Recipients IEnvelopeWrapper.Recipients => Recipients;

            string IItemWrapper.EntryID => EntryID;

            object IItemWrapper.Parent => Parent;

            string IItemWrapper.Subject => Subject;

            PropertyAccessor IItemWrapper.PropertyAccessor => base.PropertyAccessor;

            _NameSpace IItemWrapper.Session => base.Session;

            DateTime IItemWrapper.LastModificationTime => base.LastModificationTime;

            DateTime IItemWrapper.CreationTime => base.CreationTime;

            string IItemWrapper.MessageClass => base.MessageClass;

            OlDownloadState IItemWrapper.DownloadState => base.DownloadState;

            int IItemWrapper.Size => base.Size;

            string IItemWrapper.Categories => base.Categories;

            OlSensitivity IItemWrapper.Sensitivity => base.Sensitivity;

            OlImportance IItemWrapper.Importance => base.Importance;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Used internally by the plugin.
        /// </summary>
        /// 
        /// <param name="item"></param>
        /// <param name="session"></param>
        /// <param name="storeId"></param>
        /// 
        protected internal Mail(COMObject item, Session session, StoreId storeId)
            : base(session, storeId)
        {
            // Every Mail wraps the raw COM object in a new MailItemWrapper, including the replies
            // and forwards created below.
            Item = new MailItemWrapper(item);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the date the item was sent at (UTC).
        /// </summary>
        public override DateTime SubmitDate
        {
            get
            {
                try
                {
                    // DateTime.MinValue marks "no date" and is returned for unsent mails and when
                    // SentOn holds NullDateTime. Real dates are converted to UTC.
                    return Item.Sent && Item.SentOn != NullDateTime ? Item.SentOn.ToUniversalTime() : DateTime.MinValue;
                }
                catch (COMException e)
                {
                    // A true result from the handler means the COM error must reach the caller
                    // unchanged. Otherwise it is wrapped with this item's logging properties and
                    // left for the caller to log.
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties); // Don't log here.
                }
            }
        }

        /// <summary>
        /// Returns the date the mail was received at (UTC).
        /// </summary>
        public override DateTime DeliveryDate
        {
            get
            {
                try
                {
                    // Same rule for ReceivedTime: a NullDateTime value becomes DateTime.MinValue.
                    return Item.ReceivedTime != NullDateTime ? Item.ReceivedTime.ToUniversalTime() : DateTime.MinValue;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties); // Don't log here.
                }
            }
        }

        public override OlBodyFormat BodyFormat
        {
            get
            {
                try
                {
                    return Item.BodyFormat;
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties); // Don't log here.
                }
            }
        }

        /// <summary>
        /// Returns SentOn for submitted mails if valid, ReceivedTime for received mails if valid, or the base display date otherwise.
        /// SentOn and ReceivedTime returned as UTC time.
        /// </summary>
        public override DateTime DisplayDate
        {
            get
            {
                try
                {
                    // Order matters here. A submitted mail with a valid SentOn uses it even when a
                    // ReceivedTime is also set, and the base date is used only when neither is
                    // valid. This getter checks Submitted, while SubmitDate checks Sent.
                    if (Item.Submitted && Item.SentOn != NullDateTime)
                    {
                        return Item.SentOn.ToUniversalTime();
                    }
                    else if (Item.ReceivedTime != NullDateTime)
                    {
                        return Item.ReceivedTime.ToUniversalTime();
                    }
                    else
                    {
                        return base.DisplayDate;
                    }
                }
                catch (COMException e)
                {
                    if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                    {
                        throw;
                    }

                    throw new OutlookMapiException(e).Describe(LoggingProperties); // Don't log here.
                }
            }
        }

        /// <summary>
        /// Gets the NetOffice item.
        /// </summary>
        protected internal MailItemWrapper Item { get; private set; }

        /// <summary>
        /// Gets the NetOffice item as a PropertyAccessor.
        /// </summary>
        protected override IItemWrapper ItemWrapper => Item;

        /// <summary>
        /// Gets the NetOffice item as an IEnvelopeWrapper.
        /// </summary>
        protected override IEnvelopeWrapper EnvelopeWrapper => Item;

        #endregion

        #region Methods

        public override void PrintOut()
        {
            try
            {
                Item.PrintOut();
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }

                throw new OutlookMapiException(e).Describe(LoggingProperties); // Don't log here.
            }
        }

        /// <summary>
        /// Displays the email in a new window.
        /// </summary>
        /// <param name="modal"></param>
        public override void Display(object modal)
        {
            try
            {
                Item.Display(modal);
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }

                throw new OutlookMapiException(e).Describe(LoggingProperties); // Don't log here.
            }
        }

        public override Item Forward()
        {
            try
            {
                // The new COM item is wrapped with this mail's session and store ID.
                return new Mail(Item.Forward(), Session, StoreId);
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }

                throw new OutlookMapiException(e).Describe(LoggingProperties); // Don't log here.
            }
        }

        /// <summary>
        /// Moves the email to the destination folder.
        /// </summary>
        /// <param name="destFldr"></param>
        /// <returns></returns>
        public override object Move(Mapi.Sources.Folder destFldr)
        {
            try
            {
                // Returns the object Outlook gives back from the move, without wrapping it.
                return Item.Move(destFldr.MapiFolder);
            }
            catch (COMException e)
            {
                if (MapiExceptionHandler.Handle(e, null, LoggingProperties))
                {
                    throw;
                }

                throw new OutlookMapiException(e).Describe(LoggingProperties); // Don't log here.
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
                {
                    throw;
                }

                throw new OutlookMapiException(e).Describe(LoggingProperties); // Don't log here.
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
                {
                    throw;
                }

                throw new OutlookMapiException(e).Describe(LoggingProperties); // Don't log here.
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
                {
                    throw;
                }

                throw new OutlookMapiException(e).Describe(LoggingProperties); // Don't log here.
            }
        }

        /// <summary>
        /// Return the item stored in a stream.
        /// </summary>
        /// <returns></returns>
        public override Stream ContentStream()
        {
            // GetTempFileName creates an empty file on disk, so the file is deleted if SaveAs
            // fails. On success the TempFileStream takes over the file.
            string filePath = Path.GetTempFileName();
            try
            {
                Item.SaveAs(filePath);
            }
            catch
            {
                File.Delete(filePath);
                throw;
            }
            return new TempFileStream(filePath);
        }

        /// <summary>See IExtractable.PushInto()</summary>
        public override void PushInto(PropertyList outputProperties, bool extractionElseSource)
        {
            base.PushInto(outputProperties, extractionElseSource);
        }

        /// <summary>
        /// Indexes the core properties.
        /// </summary>
        /// 
        /// <param name="documentInfo"></param>
        /// 
        public override void PushInto(IDocumentInfo documentInfo)
        {
            base.PushInto(documentInfo);
        }

        /// <summary>
        /// Indexes the specified properties.
        /// </summary>
        /// <param name="outputContentStream"></param>
        /// <param name="outputType"></param>
        /// 
        public override void PushInto(Stream outputContentStream, DocumentContentType outputType)
        {
            if (outputType == OutlookPlugin.OutputContentTypes.TextPlain)
            {
                // Plain text is written as UTF-16 through Encoding.Unicode, and HTML below as
                // UTF-8. Disposing the writer also closes outputContentStream, so the caller's
                // stream is closed after either branch.
                using (StreamWriter outputStream = new StreamWriter(outputContentStream, Encoding.Unicode))
                {
                    outputStream.Write(Item.Body);
                }
            }
            else if (outputType == OutlookPlugin.OutputContentTypes.TextHtml)
            {
                using (StreamWriter outputStream = new StreamWriter(outputContentStream, Encoding.UTF8))
                {
                    // Outlook sometimes appends an onload attribute to the body tag of its HTMLBody.
                    // As this can cause performance issues on the client side, remove this onload tag if it is present.
                    outputStream.Write(RemoveOnLoadTagFromHtmlBody(Item.HTMLBody));
                }
            }
            else if (outputType == OutlookPlugin.OutputContentTypes.OutlookHtml 
                || outputType == OutlookPlugin.OutputContentTypes.MessageRfc822)
            {
                // These two types are rejected for mails instead of falling through to the base
                // implementation.
                throw new NotSupportedException().Describe("Unsupported output content type.", "type", outputType);
            }
            else
            {
                base.PushInto(outputContentStream, outputType);
            }
        }

        /// <summary>
        /// Removes the onLoad tag from the HTML body of an email for optimization (to prevent possible freezes).
        /// Outlook adds such a tag on received emails. See SCDI-669 for more info.
        /// </summary>
        /// <param name="htmlBody">HTML body of an email.</param>
        /// <returns>A modified HTML body of an email.</returns>
        private string RemoveOnLoadTagFromHtmlBody(string htmlBody)
        {
            // SCDI-669: Remove the onload attribute before saving an email in memory. 
            // This prevents performance issues when the search results are displayed.
            var startIndexOfBodyTag = htmlBody.IndexOf(@"<body", StringComparison.OrdinalIgnoreCase);
            // Without a body tag the HTML is returned unchanged.
            if (startIndexOfBodyTag < 0)
            {
                return htmlBody;
            }

            // Only an onload attribute inside the body tag itself is removed.
            var endIndexOfBodyTag = htmlBody.IndexOf(@">", startIndexOfBodyTag, StringComparison.Ordinal);
            // Only a double-quoted onload value is matched. A match beyond the first ">" after the
            // body tag belongs to other markup and is left in place. If no ">" follows,
            // endIndexOfBodyTag is -1 and every match is left in place.
            var startIndexOfOnLoadAttribute = htmlBody.IndexOf(@"onload=""", startIndexOfBodyTag + @"<body".Length, StringComparison.OrdinalIgnoreCase);
            if (startIndexOfOnLoadAttribute < 0 || startIndexOfOnLoadAttribute > endIndexOfBodyTag)
            {
                return htmlBody;
            }

            var endIndexOfOnLoadAttribute = htmlBody.IndexOf(@"""", startIndexOfOnLoadAttribute + @"onload=""".Length, StringComparison.Ordinal);
            // An onload value with no closing quote leaves the HTML unchanged.
            if (endIndexOfOnLoadAttribute < 0)
            {
                return htmlBody;
            }

            // Example: for <body onload="x()">hi the attribute starts at 6 and its closing quote
            // is at 17, so 17 - 6 + 1 = 12 characters are removed, giving <body >hi.
            return htmlBody.Remove(startIndexOfOnLoadAttribute, endIndexOfOnLoadAttribute - startIndexOfOnLoadAttribute + 1);
        }

        #endregion
    }
}
