using System.Collections.Generic;
using Interop.IndexingPlugins;
using Priritia.Utils.Configuration;

namespace Priritia.Plugins.CommonPlugin
{
    /// <summary>
    /// Base of a plug-in. The host creates it, hands it its entry point through Initialize and
    /// collects the source and extractor descriptors through the PushInto methods. The
    /// descriptors and the services are nested in it.
    /// </summary>
    public abstract partial class Plugin
    {
        /// <summary>
        /// Hands the host's entry point to the services of the process.
        /// </summary>
        public void Initialize(ISPlatformPluginsEntryPoint pluginsEntryPoint)
        {
            Services.PluginsEntryPoint = pluginsEntryPoint;
        }

        /// <summary>
        /// Adds a descriptor for each source of the plug-in.
        /// </summary>
        public abstract void PushInto(IList<SourceDescriptor> sources);

        /// <summary>
        /// Adds a descriptor for each extractor of the plug-in.
        /// </summary>
        public abstract void PushInto(IList<ExtractorDescriptor> extractors);

        /// <summary>
        /// Services shared by the plug-in's sources and extractors in the process.
        /// </summary>
        public static class Services
        {
            /// <summary>
            /// The host's factory of document infos and property lists; set by Initialize.
            /// </summary>
            public static ISPlatformPluginsEntryPoint PluginsEntryPoint { get; internal set; }

            /// <summary>
            /// The one thread on which messaging (MAPI) calls run.
            /// </summary>
            public static MessagingThread MessagingThread { get; } = new MessagingThread();

            public static PluginTaskFactory TaskFactory { get; } = new PluginTaskFactory();

            /// <summary>
            /// The host's settings for the plug-in.
            /// </summary>
            public static ConfigManager ConfigManager { get; } = new ConfigManager();
        }
    }
}
