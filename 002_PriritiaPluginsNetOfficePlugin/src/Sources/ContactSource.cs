/*
 * Exposes Outlook contact folders and contact items as an indexing source. PushInto registers it
 * under the id "OutlookContact", and GetSource looks up settings under that same id, so the two
 * strings must stay equal.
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
    public class ContactSource : OutlookSource
    {
        /// <summary>
        /// Static, so all ContactSource instances share one configuration.
        /// </summary>
        private static readonly OutlookConfiguration OutlookConfiguration = new OutlookConfiguration();

        public ContactSource()
        {
        }

        internal override OutlookConfiguration Configuration
        {
            get { return OutlookConfiguration; }
        }

        public override bool IsFolderSupported(Folder folder)
        {
            return folder.FolderType == Fields.MapiFolderType.Contact;
        }

        public override bool IsItemSupported(Item item)
        {
            return item is IContactSourceItem;
        }

        internal static void PushInto(IList<SourceDescriptor> sources)
        {
            // Registered under the AddressBook topic, the same topic GalSource uses, so both feed
            // address book results.
            sources.Add(new SourceDescriptor("OutlookContact", () => new ContactSource(), Fields.Topic.AddressBook));
        }

        internal override SearchPlatformSourceSettings GetSource()
        {
            return Services.ConfigManager.User.Engine.SearchPlatform.GetSourceFromSourceId("OutlookContact");
        }
    }
}
