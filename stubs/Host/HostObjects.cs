// Stand-in for the indexing host ("Search Platform"): the host-side objects it hands to the plug-in
// (entry point, document info, property list, state control and the enumeration,
// extraction and monitoring callbacks), each printing what the plug-in gives it.
namespace SearchPlatformHost
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using Interop.GalvoviaShared;
    using Interop.IndexingPlugins;
    using Priritia.Plugins.CommonPlugin;

    /// <summary>
    /// The host's factory of document infos and property lists.
    /// </summary>
    internal sealed class EntryPoint : ISPlatformPluginsEntryPoint
    {
        public IDocumentInfo CreateDocumentInfo() => new DocumentInfo();

        public IPropertyList CreatePropertyList() => new HostPropertyList();
    }

    internal sealed class DocumentInfo : IDocumentInfo
    {
        public string ContentType { get; set; }

        public DateTime Date { get; set; }

        public string Hash { get; set; }

        public bool VolatileSubDocuments { get; set; }
    }

    /// <summary>
    /// Name/value pairs in the order added.
    /// </summary>
    internal sealed class HostPropertyList : IPropertyList
    {
        private readonly List<KeyValuePair<string, object>> m_items = new List<KeyValuePair<string, object>>();

        public void Add(string name, object value) => m_items.Add(new KeyValuePair<string, object>(name, value));

        public int GetCount() => m_items.Count;

        public string GetName(int index) => m_items[index].Key;

        public object GetValue(int index) => m_items[index].Value;
    }

    /// <summary>
    /// The host receives nothing through it.
    /// </summary>
    internal sealed class StateControl : IStateControl
    {
    }

    /// <summary>
    /// Prints what an enumeration finds, asks for all data of everything, and keeps the sub-source
    /// URIs so that the host can descend into them.
    /// </summary>
    internal sealed class EnumCallback : DocumentSourceEnumCallback
    {
        private string m_lastFound;

        public List<string> Sources { get; } = new List<string>();

        protected override bool IsCancelled => false;

        protected override ElementDataFlags NotifySourceFound(string sourceUri)
        {
            Sources.Add(sourceUri);
            m_lastFound = sourceUri;
            Program.Line("source " + sourceUri);
            return ElementDataFlags.PROVIDE_PROPERTIES;
        }

        protected override void NotifySourceData(string sourceUri, IPropertyList sourceProperties)
        {
            Program.Line(DataOf(sourceUri));
            Program.PrintProperties(sourceProperties, "    ");
        }

        protected override ElementDataFlags NotifyDocumentFound(string documentUri)
        {
            m_lastFound = documentUri;
            Program.Line("document " + documentUri);
            return ElementDataFlags.PROVIDE_INFO | ElementDataFlags.PROVIDE_PROPERTIES;
        }

        protected override void NotifyDocumentData(string documentUri, IDocumentInfo documentInfo, IPropertyList documentProperties)
        {
            Program.Line(DataOf(documentUri));
            Program.PrintInfo(documentInfo, "    ");
            Program.PrintProperties(documentProperties, "    ");
        }

        /// <summary>
        /// The URI is left out when the data follows the element it belongs to.
        /// </summary>
        private string DataOf(string uri) => uri == m_lastFound ? "  data:" : "  data of " + uri;
    }

    /// <summary>
    /// Prints each sub-document of an extraction, asks the extractor for its content formats, reads
    /// its stream content and, when an extractor takes its content type, extracts it in turn.
    /// </summary>
    internal sealed class ExtractCallback : DocumentExtractorCallback
    {
        private readonly IDocumentExtractor m_extractor;
        private readonly string m_uri;
        private readonly string m_format;
        private readonly object m_content;
        private readonly string m_outputType;
        private readonly string m_indent;

        public ExtractCallback(IDocumentExtractor extractor, string uri, string format, object content, string outputType, string indent)
        {
            m_extractor = extractor;
            m_uri = uri;
            m_format = format;
            m_content = content;
            m_outputType = outputType;
            m_indent = indent;
        }

        protected override void NotifySubDocument(string subDocumentId, IDocumentInfo documentInfo, IPropertyList properties,
                                                  Func<string, object> provideContent)
        {
            Program.Line(m_indent + "subdocument " + subDocumentId);
            string indent = m_indent + "  ";
            Program.PrintInfo(documentInfo, indent);
            Program.PrintProperties(properties, indent);
            string[] formats = null;
            Program.Try(indent, () => formats = m_extractor.GetSubDocumentContentFormats(subDocumentId, m_format, m_content));
            if (formats == null)
                return;

            Program.Line(indent + "formats: " + Program.FormatNames(formats));
            if (Array.Exists(formats, f => Program.SameFormat(f, "stream")))
                Program.Try(indent, () => Program.PrintContent(provideContent(Program.FormatGuid("stream")), indent, null));
            if (Array.Exists(formats, f => Program.SameFormat(f, "mapi")) && Program.FindExtractor(documentInfo.ContentType, Program.FormatGuid("mapi")) != null)
                Program.Try(indent, () => Program.Extract(m_uri + "|" + subDocumentId, documentInfo.ContentType, Program.FormatGuid("mapi"),
                                                          provideContent(Program.FormatGuid("mapi")), m_outputType, indent));
        }
    }

    /// <summary>
    /// Prints each change the source reports.
    /// </summary>
    internal sealed class MonitorCallback : IDocumentSourceMonitorCallback
    {
        public void OnElementRemoved(MonitoringElementType elementType, string uri) => Report("removed", elementType, uri);

        public void OnElementModified(MonitoringElementType elementType, string uri) => Report("modified", elementType, uri);

        private static void Report(string change, MonitoringElementType elementType, string uri)
        {
            Program.Line(string.Format("{0:HH:mm:ss.fff} {1} {2} {3}", DateTime.Now, change,
                                       elementType == MonitoringElementType.ELEMENT_TYPE_SOURCE ? "source" : "document", uri));
        }
    }
}
