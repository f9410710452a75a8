/*
 * Exposes Outlook mail as an indexing source under the id "OutlookMail" and the Messaging topic.
 * Unlike the other sources beside it, it also drives change monitoring: starting enables the
 * session's monitoring for this source and its shared static configuration, and stopping disables
 * it. GetSource must use the same id string as PushInto.
 */
using System.Collections.Generic;
using Priritia.Common.Definitions.Fields;
using static Priritia.Plugins.CommonPlugin.Plugin;
using Priritia.Plugins.NetOfficePlugin.Mapi;
using Priritia.Plugins.NetOfficePlugin.Mapi.Items;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;
using Priritia.Utils.Configuration;
using Interop.IndexingPlugins;

namespace Priritia.Plugins.NetOfficePlugin.Sources
{
    public class MailSource : OutlookSource
    {
        private static readonly OutlookConfiguration OutlookConfiguration = new OutlookConfiguration();

        public MailSource()
        {
        }

        internal override OutlookConfiguration Configuration
        {
            get { return OutlookConfiguration; }
        }

        /// <summary>
        /// The include and exclude arguments are ignored; monitoring is enabled for this source as
        /// a whole.
        /// </summary>
        public override void InternalStartMonitoring(object sourcesToMonitor, object sourcesToExclude)
        {
            Session.EnableSourceMonitoring(this, Configuration);
        }

        public override void InternalStopMonitoring()
        {
            // Takes no source argument, so it turns off whatever monitoring the session holds.
            Session.DisableSourceMonitoring();
        }

        public override bool IsFolderSupported(Folder folder)
        {
            // Both generic mailbox folders and the inbox count as mail folders.
            return folder.FolderType == Fields.MapiFolderType.Mbox ||
                   folder.FolderType == Fields.MapiFolderType.Inbox;
        }

        public override bool IsItemSupported(Item item)
        {
            return item is IMailSourceItem;
        }

        internal static void PushInto(IList<SourceDescriptor> sources)
        {
            sources.Add(new SourceDescriptor("OutlookMail", () => new MailSource(), Fields.Topic.Messaging));
        }

        internal override SearchPlatformSourceSettings GetSource()
        {
            return Services.ConfigManager.User.Engine.SearchPlatform.GetSourceFromSourceId("OutlookMail");
        }
    }
}
