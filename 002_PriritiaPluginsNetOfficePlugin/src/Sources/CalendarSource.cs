/*
 * Exposes Outlook calendar folders and appointment items as an indexing source. PushInto registers
 * it under the id "OutlookCalendar", and GetSource reads the user's search platform settings under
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
    public class CalendarSource : OutlookSource
    {
        /// <summary>
        /// Static, so every CalendarSource shares this one configuration through the Configuration
        /// override.
        /// </summary>
        private static readonly OutlookConfiguration OutlookConfiguration = new OutlookConfiguration();

        public CalendarSource()
        {
        }

        internal override OutlookConfiguration Configuration
        {
            get { return OutlookConfiguration; }
        }

        public override bool IsFolderSupported(Folder folder)
        {
            // Only folders whose MAPI type is Calendar qualify; other folder types belong to the
            // other sources.
            return folder.FolderType == Fields.MapiFolderType.Calendar;
        }

        public override bool IsItemSupported(Item item)
        {
            return item is IAppointmentSourceItem;
        }

        internal static void PushInto(IList<SourceDescriptor> sources)
        {
            // The factory lambda creates a new source each time the descriptor is used.
            sources.Add(new SourceDescriptor("OutlookCalendar", () => new CalendarSource(), Fields.Topic.Calendar));
        }

        internal override SearchPlatformSourceSettings GetSource()
        {
            return Services.ConfigManager.User.Engine.SearchPlatform.GetSourceFromSourceId("OutlookCalendar");
        }
    }
}
