/*
 * Adapts the host's string- and COM-typed extractor calls to typed values for derived extractors.
 * ExtractData parses the input format and rejects unsupported ones with E_INVALIDARG before any
 * other work. It then wraps the URI, the content types, the output IStream (as a write-only
 * Stream) and the property list, and passes them to InternalExtractData.
 * GetSubDocumentContentFormats runs the other way, turning the extractor's typed format list back
 * into strings for the host.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using Interop.GalvoviaShared;
using Interop.IndexingPlugins;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.COM;
using Priritia.Common.Library.System.Strings;
using Priritia.Plugins.CommonPlugin.Exceptions;

namespace Priritia.Plugins.CommonPlugin
{
    /// <summary>
    /// Base of extractors. It implements the host's IDocumentExtractor: the calls are wrapped and
    /// dispatched to the Internal* members the extractor implements, and SetConfig goes to the
    /// extractor's IConfigurablePlugin, if it has one.
    /// </summary>
    public abstract class DocumentExtractor : IDocumentExtractor
    {
        /// <summary>
        /// Whether the extractor reads content in this format; all formats by default.
        /// </summary>
        protected virtual bool IsSupportedFormat(DocumentContentFormat requestedFormat)
        {
            return true;
        }

        protected abstract void InternalExtractData(SysUri documentUri, DocumentContentType inputContentType,
                                                    DocumentContentFormat inputContentFormat, object inputContent,
                                                    DocumentContentType outputContentType, Stream outputContentStream,
                                                    PropertyList outputProperties, DocumentExtractorCallback documentExtractorCallback,
                                                    ExtractionFlags extractionFlags, int extractionSize);

        protected abstract DocumentContentFormatList InternalGetSubDocumentContentFormats(ISubDocumentId subDocumentId,
            DocumentContentFormat parentDocumentContentFormat, object parentDocumentContent);

        /// <summary>
        /// A format the extractor does not read is an invalid argument. The output stream,
        /// property list and callback may be null; the callback, when given, is a
        /// DocumentExtractorCallback.
        /// </summary>
        public void ExtractData(string documentUri, string inputContentType, string inputContentFormat, object inputContent,
                                string outputContentType, IStream outputContentStream, IPropertyList outputProperties,
                                object documentExtractorCallback, ExtractionFlags extractionFlags, int extractionSize)
        {
            // The format is parsed once so that the object checked here is the same one passed on
            // to InternalExtractData.
            var format = new DocumentContentFormat(inputContentFormat);
            if (!IsSupportedFormat(format))
                throw new PluginInvalidArgumentException("inputContentFormat");

            // The callback is cast with "as", so an object of any other type reaches the extractor
            // as null, just as when none is given.
            InternalExtractData(SysUri.Wrap(documentUri), new DocumentContentType(inputContentType), format, inputContent,
                                new DocumentContentType(outputContentType),
                                outputContentStream == null ? null : new ComOutputStream(outputContentStream),
                                outputProperties == null ? null : new PropertyList(outputProperties),
                                documentExtractorCallback as DocumentExtractorCallback, extractionFlags, extractionSize);
        }

        public string[] GetSubDocumentContentFormats(string subDocumentId, string parentContentFormat, object parentContent)
        {
            DocumentContentFormatList formats = InternalGetSubDocumentContentFormats(new SubDocumentId(subDocumentId),
                                                                                     new DocumentContentFormat(parentContentFormat), parentContent);
            // A null list from the extractor reaches the host as a null array; otherwise the host
            // gets one string per format, in list order.
            return formats?.Select(format => format.ToString()).ToArray();
        }

        /// <summary>
        /// Explicit implementation, so this is reachable only through IDocumentExtractor; an
        /// extractor that does not implement IConfigurablePlugin ignores the configuration.
        /// </summary>
        void IDocumentExtractor.SetConfig(IPropertyList pluginConfig)
        {
            (this as IConfigurablePlugin)?.SetConfig(pluginConfig);
        }

        /// <summary>
        /// Sub-document id received from the host.
        /// </summary>
        private sealed class SubDocumentId : StringType, ISubDocumentId
        {
            public SubDocumentId(string str)
                : base(str, true)
            {
            }
        }

        /// <summary>
        /// Write-only stream over the host's output IStream.
        /// </summary>
        private sealed class ComOutputStream : Stream
        {
            private readonly IStream m_stream;

            public ComOutputStream(IStream stream)
            {
                m_stream = stream;
            }

            public override bool CanRead => false;

            public override bool CanSeek => false;

            public override bool CanWrite => true;

            /// <summary>
            /// The stream is forward-only, so Length and Position always throw; callers must check
            /// CanSeek before using them.
            /// </summary>
            public override long Length => throw new NotSupportedException();

            public override long Position
            {
                get => throw new NotSupportedException();
                set => throw new NotSupportedException();
            }

            public override void Flush()
            {
                // Commit with flag 0 (STGC_DEFAULT) asks the host's stream to persist what has
                // been written so far.
                m_stream.Commit(0);
            }

            /// <summary>
            /// Reading and seeking are not supported, matching CanRead and CanSeek being false.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

            public override void SetLength(long value) => throw new NotSupportedException();

            public override void Write(byte[] buffer, int offset, int count)
            {
                // IStream.Write takes no offset and always writes from the start of the array, so
                // a slice that does not begin at zero is copied out first. For example, offset 4
                // and count 10 copy bytes 4 to 13 into a new 10-byte array.
                if (offset != 0)
                {
                    var part = new byte[count];
                    Buffer.BlockCopy(buffer, offset, part, 0, count);
                    buffer = part;
                }

                // IntPtr.Zero tells the host not to report how many bytes it wrote.
                m_stream.Write(buffer, count, IntPtr.Zero);
            }
        }
    }
}
