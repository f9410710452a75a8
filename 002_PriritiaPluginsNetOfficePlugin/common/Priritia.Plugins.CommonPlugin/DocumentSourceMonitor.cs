using System;
using Interop.GalvoviaShared;
using Interop.IndexingPlugins;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Library.COM;
using Priritia.Plugins.CommonPlugin.Exceptions;

namespace Priritia.Plugins.CommonPlugin
{
    /// <summary>
    /// Base of document sources. The host calls the public methods with its own values; they
    /// wrap them and dispatch to the Internal* members the source implements.
    /// </summary>
    public abstract class DocumentSourceMonitor : IDisposable
    {
        /// <summary>
        /// The host callback given to StartMonitoring; null when not monitoring.
        /// </summary>
        protected IDocumentSourceMonitorCallback MonitoringCallback { get; private set; }

        protected abstract bool InternalIsAvailable { get; }

        public abstract void InternalStartMonitoring(object sourcesToMonitor, object sourcesToExclude);

        public abstract void InternalStopMonitoring();

        protected abstract void InternalEnumElements(SysUri sourceUri, DocumentSourceEnumCallback sourceEnumCallback, EnumerationFlags enumFlags);

        protected abstract void InternalGetSourceProperties(SysUri sourceUri, PropertyList sourceProperties);

        protected abstract object InternalGetDocumentData(SysUri documentUri, ElementDataFlags requestedDocumentData, IDocumentInfo documentInfo,
                                                          PropertyList documentPropertyList, DocumentContentFormat requestedFormat, IStateControl stateControl);

        protected abstract DocumentContentFormatList InternalGetDocumentContentFormats(SysUri documentUri);

        protected abstract bool IsSupportedFormat(SysUri documentUri, DocumentContentFormat requestedFormat);

        public bool IsAvailable()
        {
            return InternalIsAvailable;
        }

        /// <summary>
        /// Reports what lies below the source URI (null or empty for the top level) to the
        /// callback.
        /// </summary>
        public void EnumElements(string sourceUri, DocumentSourceEnumCallback sourceEnumCallback, EnumerationFlags enumFlags)
        {
            sourceEnumCallback.SourceUri = sourceUri;
            InternalEnumElements(SysUri.Wrap(sourceUri), sourceEnumCallback, enumFlags);
        }

        public void GetSourceProperties(string sourceUri, IPropertyList sourceProperties)
        {
            InternalGetSourceProperties(SysUri.Wrap(sourceUri), new PropertyList(sourceProperties));
        }

        /// <summary>
        /// Fills the info and properties given (either may be null) as requested, and returns the
        /// content in the requested format (a format GUID) when content is requested. A format
        /// the source does not support is an invalid argument. A URI given as content reaches the
        /// host as its text.
        /// </summary>
        public object GetDocumentData(string documentUri, ElementDataFlags requestedDocumentData, IDocumentInfo documentInfo,
                                      IPropertyList documentProperties, string requestedFormat, IStateControl stateControl)
        {
            SysUri uri = SysUri.Wrap(documentUri);
            DocumentContentFormat format = requestedFormat == null ? null : new DocumentContentFormat(requestedFormat);
            if (requestedDocumentData.HasFlag(ElementDataFlags.PROVIDE_CONTENT) && (format == null || !IsSupportedFormat(uri, format)))
                throw new PluginInvalidArgumentException("requestedFormat");

            object content = InternalGetDocumentData(uri, requestedDocumentData, documentInfo,
                                                     documentProperties == null ? null : new PropertyList(documentProperties), format, stateControl);
            return content is SysUri ? content.ToString() : content;
        }

        /// <summary>
        /// The formats the document content can be had in, preferred first.
        /// </summary>
        public DocumentContentFormatList GetDocumentContentFormats(string documentUri)
        {
            return InternalGetDocumentContentFormats(SysUri.Wrap(documentUri));
        }

        /// <summary>
        /// Keeps the callback for the source's change reports; it is dropped again when starting
        /// fails.
        /// </summary>
        public void StartMonitoring(IDocumentSourceMonitorCallback monitoringCallback, object sourcesToMonitor, object sourcesToExclude)
        {
            MonitoringCallback = monitoringCallback;
            try
            {
                InternalStartMonitoring(sourcesToMonitor, sourcesToExclude);
            }
            catch
            {
                MonitoringCallback = null;
                throw;
            }
        }

        public void StopMonitoring()
        {
            try
            {
                InternalStopMonitoring();
            }
            finally
            {
                MonitoringCallback = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the monitoring callback; sources override it to release their resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            MonitoringCallback = null;
        }
    }
}
