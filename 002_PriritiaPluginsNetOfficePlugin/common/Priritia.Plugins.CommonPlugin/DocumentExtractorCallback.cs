using System;
using Interop.GalvoviaShared;
using Interop.IndexingPlugins;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Library.COM;

namespace Priritia.Plugins.CommonPlugin
{
    /// <summary>
    /// Receives the sub-documents found while a document is extracted. The host derives from it
    /// and implements NotifySubDocument; the extractor calls PullFrom.
    /// </summary>
    public abstract class DocumentExtractorCallback
    {
        /// <summary>
        /// A sub-document with its info and properties. provideContent returns its content in the
        /// format named (a format GUID) and is valid only during the call.
        /// </summary>
        protected abstract void NotifySubDocument(string subDocumentId, IDocumentInfo documentInfo, IPropertyList properties,
                                                  Func<string, object> provideContent);

        /// <summary>
        /// Hands a sub-document to the host, with its info and its (source) properties in objects
        /// made by the host's entry point.
        /// </summary>
        public void PullFrom(ISubDocument subDocument)
        {
            ISPlatformPluginsEntryPoint entryPoint = Plugin.Services.PluginsEntryPoint;
            IDocumentInfo documentInfo = entryPoint.CreateDocumentInfo();
            subDocument.PushInto(documentInfo);
            var properties = new PropertyList(entryPoint.CreatePropertyList());
            subDocument.PushInto(properties, false);
            NotifySubDocument(subDocument.SubDocumentId.ToString(), documentInfo, properties.Inner,
                              format => subDocument.ProvideContent(new DocumentContentFormat(format)));
        }
    }
}
