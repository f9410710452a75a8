using System;
using Interop.IndexingPlugins;
using Priritia.Common.Definitions.SearchPlatform;

namespace Priritia.Plugins.CommonPlugin
{
    public abstract partial class Plugin
    {
        /// <summary>
        /// Registers one extractor: the content types and formats it reads, the content types it
        /// writes and how to create an instance.
        /// </summary>
        public class ExtractorDescriptor
        {
            private readonly Func<IDocumentExtractor> m_factory;

            public ExtractorDescriptor(DocumentContentTypeList inputContentTypes, DocumentContentTypeList outputContentTypes,
                                       DocumentContentFormatList inputContentFormats, Func<IDocumentExtractor> factory)
            {
                InputContentTypes = inputContentTypes;
                OutputContentTypes = outputContentTypes;
                InputContentFormats = inputContentFormats;
                m_factory = factory;
            }

            public DocumentContentTypeList InputContentTypes { get; }

            public DocumentContentTypeList OutputContentTypes { get; }

            public DocumentContentFormatList InputContentFormats { get; }

            /// <summary>
            /// A new instance of the extractor.
            /// </summary>
            public IDocumentExtractor Create()
            {
                return m_factory();
            }
        }
    }
}
