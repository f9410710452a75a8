/*
 * Exposes Outlook note folders and sticky note items as an indexing source. PushInto registers it
 * under the id "OutlookStickyNote" with the StickyNote topic, and GetSource reads settings under
 * that same id, so the two strings must stay equal.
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
    public class StickyNoteSource : OutlookSource
    {
        /// <summary>
        /// Static, so all StickyNoteSource instances share one configuration.
        /// </summary>
        private static readonly OutlookConfiguration OutlookConfiguration = new OutlookConfiguration();

        public StickyNoteSource()
        {
        }

        internal override OutlookConfiguration Configuration
        {
            get { return OutlookConfiguration; }
        }

        public override bool IsFolderSupported(Folder folder)
        {
            return folder.FolderType == Fields.MapiFolderType.Note;
        }

        public override bool IsItemSupported(Item item)
        {
            // Items are accepted by interface type, whatever folder they were found in.
            return item is IStickyNoteSourceItem;
        }

        internal static void PushInto(IList<SourceDescriptor> sources)
        {
            sources.Add(new SourceDescriptor("OutlookStickyNote", () => new StickyNoteSource(), Fields.Topic.StickyNote));
        }

        internal override SearchPlatformSourceSettings GetSource()
        {
            return Services.ConfigManager.User.Engine.SearchPlatform.GetSourceFromSourceId("OutlookStickyNote");
        }
    }
}
