using Interop.GalvoviaShared;
using Interop.IndexingPlugins;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.COM;
using Priritia.Plugins.CommonPlugin.Exceptions;

namespace Priritia.Plugins.CommonPlugin
{
    /// <summary>
    /// Receives what an enumeration finds. The host derives from it and implements the protected
    /// members; the source calls the public ones with the names of what it finds below the
    /// enumerated URI, and the host is given full URIs: the enumerated URI, "\" and the name, or
    /// the bare name at the top level.
    /// </summary>
    public abstract class DocumentSourceEnumCallback
    {
        /// <summary>
        /// The URI being enumerated; set by DocumentSourceMonitor.EnumElements.
        /// </summary>
        internal string SourceUri { get; set; }

        /// <summary>
        /// True once the host wants the enumeration to stop.
        /// </summary>
        protected abstract bool IsCancelled { get; }

        /// <summary>
        /// A sub-source was found; the host answers which of its data it wants.
        /// </summary>
        protected abstract ElementDataFlags NotifySourceFound(string sourceUri);

        protected abstract void NotifySourceData(string sourceUri, IPropertyList sourceProperties);

        /// <summary>
        /// A document was found; the host answers which of its data it wants.
        /// </summary>
        protected abstract ElementDataFlags NotifyDocumentFound(string documentUri);

        /// <summary>
        /// Info and properties are null when not provided.
        /// </summary>
        protected abstract void NotifyDocumentData(string documentUri, IDocumentInfo documentInfo, IPropertyList documentProperties);

        /// <summary>
        /// Throws PluginAbortException when the host has cancelled the enumeration.
        /// </summary>
        public void CheckStatus()
        {
            if (IsCancelled)
                throw new PluginAbortException("Enumeration cancelled by the host.", null);
        }

        public ElementDataFlags OnSourceFound(ISubSourceId sourceId)
        {
            return NotifySourceFound(MakeUri(sourceId.ToString()));
        }

        public void ProvideSourceData(ISubSourceId sourceId, PropertyList sourceProperties)
        {
            NotifySourceData(MakeUri(sourceId.ToString()), sourceProperties?.Inner);
        }

        /// <summary>
        /// The name is the document's last URI part.
        /// </summary>
        public ElementDataFlags OnDocumentFound(string documentName)
        {
            return NotifyDocumentFound(MakeUri(documentName));
        }

        public void ProvideDocumentData(string documentName, IDocumentInfo documentInfo, PropertyList documentProperties)
        {
            NotifyDocumentData(MakeUri(documentName), documentInfo, documentProperties?.Inner);
        }

        private string MakeUri(string name)
        {
            return string.IsNullOrEmpty(SourceUri) ? name : SourceUri + "\\" + name;
        }
    }
}
