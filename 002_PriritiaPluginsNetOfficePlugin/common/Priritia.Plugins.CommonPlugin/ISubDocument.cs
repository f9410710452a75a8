using System;
using Interop.IndexingPlugins;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.COM;

namespace Priritia.Plugins.CommonPlugin
{
    /// <summary>
    /// A part of a document (attachment, occurrence) that the host indexes as a document of its
    /// own.
    /// </summary>
    public interface ISubDocument : IDisposable
    {
        ISubDocumentId SubDocumentId { get; }

        /// <summary>
        /// The content in the requested format.
        /// </summary>
        object ProvideContent(DocumentContentFormat requestedFormat);

        void PushInto(IDocumentInfo documentInfo);

        void PushInto(PropertyList outputProperties, bool extractionElseSource);
    }
}
