using System;
using System.IO;
using System.Text;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Library;
using Priritia.Common.Library.Conversion;
using Priritia.Plugins.NetOfficePlugin.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;

namespace Priritia.Plugins.NetOfficePlugin.Mapi.Items
{
    /// <summary>
    /// Represents a sticky note. A note is a body only: it has no attachments, sensitivity or
    /// importance.
    /// </summary>
    internal class Note : Item, IStickyNoteSourceItem
    {
        /// <summary>
        /// Initializes a new instance of the Note class.
        /// </summary>
        /// <param name="item">The wrapped note item.</param>
        /// <param name="session">Session.</param>
        /// <param name="storeId">Identifier of the note's mail store.</param>
        protected internal Note(NetOffice.COMObject item, Session session, StoreId storeId)
            : base(session, storeId)
        {
            Item = new NoteItemWrapper(item);
        }

        /// <summary>
        /// Gets the wrapped note.
        /// </summary>
        protected internal NoteItemWrapper Item { get; private set; }

        protected override Item.IItemWrapper ItemWrapper
        {
            get { return Item; }
        }

        /// <summary>
        /// Gets a stream on the note saved to a temporary file; the caller disposes it.
        /// </summary>
        public override Stream ContentStream()
        {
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
            return new TempFileStream(fileName);
        }

        /// <summary>
        /// Writes the note's body: plain text as UTF-16, HTML as UTF-8.
        /// </summary>
        public override void PushInto(Stream outputContentStream, DocumentContentType outputType)
        {
            if (outputType == OutlookPlugin.OutputContentTypes.TextPlain)
            {
                using (var sw = new StreamWriter(outputContentStream, Encoding.Unicode))
                {
                    sw.Write(Item.Body);
                }
            }
            else if (outputType == OutlookPlugin.OutputContentTypes.TextHtml)
            {
                using (var sw = new StreamWriter(outputContentStream, Encoding.UTF8))
                {
                    sw.Write(Item.Body.ToHtml());
                }
            }
            else
            {
                base.PushInto(outputContentStream, outputType);
            }
        }

        /// <summary>
        /// A note has no attachments.
        /// </summary>
        protected internal override Attachments GetAttachments()
        {
            return new Attachments();
        }

        protected override NetOffice.OutlookApi.Attachment GetInternalAttachment(AttachmentId attachmentId)
        {
            throw new NotSupportedException("A note has no attachments.");
        }

        /// <summary>
        /// Exposes the note item through the item interface; the common members come from
        /// NoteItem, and the two a note lacks read as normal.
        /// </summary>
        public class NoteItemWrapper : NoteItem, Item.IItemWrapper
        {
            public NoteItemWrapper(object item) : base((NetOffice.COMObject)item)
            {
            }

            OlSensitivity IItemWrapper.Sensitivity
            {
                get { return OlSensitivity.olNormal; }
            }

            OlImportance IItemWrapper.Importance
            {
                get { return OlImportance.olImportanceNormal; }
            }
        }
    }
}
