using System;
using Priritia.Common.Definitions.Fields;

namespace Priritia.Plugins.CommonPlugin
{
    public abstract partial class Plugin
    {
        /// <summary>
        /// Registers one document source: its id, its topic and how to create an instance.
        /// </summary>
        public class SourceDescriptor
        {
            private readonly Func<DocumentSourceMonitor> m_factory;

            public SourceDescriptor(string sourceId, Func<DocumentSourceMonitor> factory, Fields.Topic topic)
            {
                SourceId = sourceId;
                m_factory = factory;
                Topic = topic;
            }

            public string SourceId { get; }

            public Fields.Topic Topic { get; }

            /// <summary>
            /// A new instance of the source.
            /// </summary>
            public DocumentSourceMonitor Create()
            {
                return m_factory();
            }
        }
    }
}
