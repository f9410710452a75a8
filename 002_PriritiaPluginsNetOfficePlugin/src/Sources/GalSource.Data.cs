using Interop.IndexingPlugins;
using Priritia.Common.Library.COM;
using Priritia.Plugins.CommonPlugin;
using Priritia.Plugins.NetOfficePlugin.Mapi.Items;
using Priritia.Plugins.NetOfficePlugin.Mapi.Items.GalItems;

namespace Priritia.Plugins.NetOfficePlugin.Sources
{
    /// <summary>
    /// The data the GAL source hands to the host for each address entry.
    /// </summary>
    public partial class GalSource
    {
        /// <summary>
        /// An entry's document properties are its source-mode properties.
        /// </summary>
        private void ProvideSourceProperties(Item item, PropertyList documentProperties)
        {
            item.PushInto(documentProperties, false);
        }

        /// <summary>
        /// Reports an entry as a document named by its bare entry id, the text GalItemUri parses
        /// back, and provides the info and properties the host asks for.
        /// </summary>
        private void ProcessContact(GalItem item, DocumentSourceEnumCallback sourceEnumCallback)
        {
            ReportDocument(item.ItemId.ToString(), item, ProvideSourceProperties, sourceEnumCallback);
        }
    }
}
