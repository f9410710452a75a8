using System;
using Interop.IndexingPlugins;
using Priritia.Common.Library.COM;
using Priritia.Plugins.CommonPlugin;
using Priritia.Plugins.NetOfficePlugin.Mapi.Items;
using Priritia.Plugins.NetOfficePlugin.Mapi.Sources;

namespace Priritia.Plugins.NetOfficePlugin.Sources
{
  /// <summary>
  /// The data an Outlook source hands to the host: store, folder and item properties, and the
  /// documents found while enumerating.
  /// </summary>
  public abstract partial class OutlookSource
  {
    /// <summary>
    /// A new property list from the host's entry point.
    /// </summary>
    protected static PropertyList CreatePropertyList()
    {
      return new PropertyList(Plugin.Services.PluginsEntryPoint.CreatePropertyList());
    }

    private PropertyList ProvideStoreProperties(Store store)
    {
      PropertyList sourceProperties = CreatePropertyList();
      ProvideStoreProperties(store, sourceProperties);
      return sourceProperties;
    }

    private PropertyList ProvideFolderProperties(Folder folder)
    {
      PropertyList sourceProperties = CreatePropertyList();
      ProvideFolderProperties(folder, sourceProperties);
      return sourceProperties;
    }

    /// <summary>
    /// A store is shown by its name; like items, "isremote" is written only when true.
    /// </summary>
    private void ProvideStoreProperties(Store store, PropertyList sourceProperties)
    {
      sourceProperties.SafeAddProperty("title", () => store.Title, () => store.LoggingProperties);
      sourceProperties.SafeAddProperty("displayname", () => store.DisplayName, () => store.LoggingProperties);
      sourceProperties.SafeAddProperty("location", () => store.Location, () => store.LoggingProperties);
      sourceProperties.SafeAddProperty("displaylocation", () => store.DisplayLocation, () => store.LoggingProperties);
      sourceProperties.SafeAddProperty("internal_isdefaultstore", () => store.IsDefault, () => store.LoggingProperties);
      sourceProperties.SafeAddProperty("isremote", () => true, () => store.LoggingProperties, () => store.IsRemote);
    }

    /// <summary>
    /// A folder adds its special-folder type and the flags of its store.
    /// </summary>
    private void ProvideFolderProperties(Folder folder, PropertyList sourceProperties)
    {
      sourceProperties.SafeAddProperty("title", () => folder.Title, () => folder.LoggingProperties);
      sourceProperties.SafeAddProperty("displayname", () => folder.DisplayName, () => folder.LoggingProperties);
      sourceProperties.SafeAddProperty("location", () => folder.Location, () => folder.LoggingProperties);
      sourceProperties.SafeAddProperty("displaylocation", () => folder.DisplayLocation, () => folder.LoggingProperties);
      sourceProperties.SafeAddProperty("internal_emailfoldertype", () => (int) folder.Type(), () => folder.LoggingProperties);
      sourceProperties.SafeAddProperty("internal_isdefaultstore", () => folder.Store.IsDefault, () => folder.LoggingProperties, () => folder.Store != null);
      sourceProperties.SafeAddProperty("isremote", () => true, () => folder.LoggingProperties, () => folder.Store != null && folder.Store.IsRemote);
    }

    /// <summary>
    /// An item's document properties are its source-mode properties.
    /// </summary>
    private void ProvideItemProperties(Item item, PropertyList documentProperties)
    {
      item.PushInto(documentProperties, false);
    }

    /// <summary>
    /// Reports an item as a document and provides the info and properties the host asks for.
    /// </summary>
    private void ProcessItem(Item item, DocumentSourceEnumCallback sourceEnumCallback)
    {
      ReportDocument(item.DocumentName, item, ProvideItemProperties, sourceEnumCallback);
    }

    /// <summary>
    /// Reports an item as a document of the given name and provides the info and the properties
    /// (filled by provideProperties) that the host asks for.
    /// </summary>
    protected void ReportDocument(string documentName, Item item, Action<Item, PropertyList> provideProperties, DocumentSourceEnumCallback sourceEnumCallback)
    {
      ElementDataFlags ret = sourceEnumCallback.OnDocumentFound(documentName);
      if (!ret.HasFlag(ElementDataFlags.PROVIDE_INFO) && !ret.HasFlag(ElementDataFlags.PROVIDE_PROPERTIES))
        return;

      IDocumentInfo documentInfo = ret.HasFlag(ElementDataFlags.PROVIDE_INFO) ? ProvideItemDocumentInfo(item) : null;
      PropertyList documentProperties = null;
      if (ret.HasFlag(ElementDataFlags.PROVIDE_PROPERTIES))
      {
        documentProperties = CreatePropertyList();
        provideProperties(item, documentProperties);
      }

      sourceEnumCallback.ProvideDocumentData(documentName, documentInfo, documentProperties);
    }
  }
}
