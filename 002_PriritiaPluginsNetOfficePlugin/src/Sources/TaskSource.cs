/*
 * Exposes Outlook task folders and task items as an indexing source. PushInto registers it under
 * the id "OutlookTask" with the Tasks topic, and GetSource reads settings under that same id, so
 * the two strings must stay equal.
 */
using System.Collections.Generic;
using Priritia.Common.Definitions.Fields;
using static Priritia.Plugins.CommonPlugin.Plugin;
using Priritia.Plugins.NetOfficePlugin.Mapi.Items;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Utils.Configuration;
using Interop.IndexingPlugins;


namespace Priritia.Plugins.NetOfficePlugin.Sources
{
    public class TaskSource : OutlookSource
    {
        /// <summary>
        /// Static, so all TaskSource instances share one configuration.
        /// </summary>
        private static readonly OutlookConfiguration OutlookConfiguration = new OutlookConfiguration();

        public TaskSource()
        {
        }

        internal override OutlookConfiguration Configuration
        {
            get { return OutlookConfiguration; }
        }

        public override bool IsFolderSupported(Folder folder)
        {
            // Only folders whose MAPI type is Task qualify.
            return folder.FolderType == Fields.MapiFolderType.Task;
        }

        public override bool IsItemSupported(Item item)
        {
            return item is ITaskSourceItem;
        }

        internal static void PushInto(IList<SourceDescriptor> sources)
        {
            sources.Add(new SourceDescriptor("OutlookTask", () => new TaskSource(), Fields.Topic.Tasks));
        }

        internal override SearchPlatformSourceSettings GetSource()
        {
            return Services.ConfigManager.User.Engine.SearchPlatform.GetSourceFromSourceId("OutlookTask");
        }
    }
}
