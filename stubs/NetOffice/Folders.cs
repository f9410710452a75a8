// Stand-in for the NetOffice Outlook object model (Outlook is a host program that can't run here):
// stores, folders, their collections and the property accessor.
using NetOffice.OutlookApi.Enums;
using NetOffice.OutlookApi.Model;

namespace NetOffice.OutlookApi
{
    /// <summary>A store of the mailbox.</summary>
    public class _Store : COMObject
    {
        internal _Store(COMObject parentObject, StoreNode node)
            : base(parentObject, node)
        {
        }

        public _Store(COMObject replacedObject)
            : base(replacedObject)
        {
        }

        private StoreNode N => (StoreNode)Data;

        public string StoreID => N.Id;

        public string DisplayName => N["name"];

        public string FilePath => N["file"] ?? string.Empty;

        public OlExchangeStoreType ExchangeStoreType => Mailbox.Parse(N["type"], OlExchangeStoreType.olNotExchange);

        public PropertyAccessor PropertyAccessor => new PropertyAccessor(this);

        public MAPIFolder GetRootFolder() => MAPIFolder.Of(this, N.Root);

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType) => MAPIFolder.Of(this, Mailbox.DefaultFolder(N, folderType));
    }

    /// <summary>A store of the mailbox.</summary>
    public class Store : _Store
    {
        internal Store(COMObject parentObject, StoreNode node)
            : base(parentObject, node)
        {
        }

        public Store(COMObject replacedObject)
            : base(replacedObject)
        {
        }
    }

    /// <summary>The stores of the mailbox (1-based).</summary>
    public class Stores : COMObject
    {
        internal Stores(COMObject parentObject)
            : base(parentObject, null)
        {
        }

        public int Count => Box.Stores.Count;

        public Store this[int index] => new Store(this, At(Box.Stores, index));
    }

    /// <summary>A folder. Its parent is the parent folder, or the namespace for a root folder.</summary>
    public class MAPIFolder : COMObject
    {
        internal MAPIFolder(COMObject parentObject, FolderNode node)
            : base(parentObject, node)
        {
        }

        public MAPIFolder(COMObject replacedObject)
            : base(replacedObject)
        {
        }

        private FolderNode N => (FolderNode)Data;

        public object Parent => N.Parent != null ? new MAPIFolder(this, N.Parent) : (object)new NameSpace(this);

        public string StoreID => N.Store.Id;

        public string EntryID => N.Id;

        public string Name => N["name"];

        public string FolderPath => N.FolderPath;

        public string FullFolderPath => N.FolderPath;

        public OlItemType DefaultItemType => N.ItemType;

        public _Folders Folders => new _Folders(this);

        public _Items Items => new _Items(this);

        public PropertyAccessor PropertyAccessor => new PropertyAccessor(this);

        internal static MAPIFolder Of(COMObject parentObject, FolderNode node)
        {
            return new MAPIFolder(parentObject, node ?? throw Mailbox.NotFound("Folder"));
        }
    }

    /// <summary>The subfolders of a folder (1-based).</summary>
    public class _Folders : COMObject
    {
        internal _Folders(MAPIFolder parentObject)
            : base(parentObject, parentObject.Data)
        {
        }

        public int Count => ((FolderNode)Data).Folders.Count;

        public MAPIFolder this[int index] => new MAPIFolder(this, At(((FolderNode)Data).Folders, index));
    }

    /// <summary>The items of a folder (1-based), each as the proxy class of its message class.</summary>
    public class _Items : COMObject
    {
        internal _Items(MAPIFolder parentObject)
            : base(parentObject, parentObject.Data)
        {
        }

        public int Count => ((FolderNode)Data).Items.Count;

        public object this[int index] => OutlookItem.Create(this, At(((FolderNode)Data).Items, index));
    }

    /// <summary>
    /// Reads MAPI properties by schema URI; one that is not set fails with MAPI_E_NOT_FOUND, and one that
    /// cannot be read with its error, as in Outlook.
    /// </summary>
    public class PropertyAccessor : COMObject
    {
        internal PropertyAccessor(COMObject parentObject)
            : base(parentObject, parentObject.Data)
        {
        }

        public object GetProperty(string schemaName)
        {
            var value = Data.GetProperty(schemaName)
                ?? throw new System.Runtime.InteropServices.COMException("The property \"" + schemaName + "\" is unknown or cannot be found.", unchecked((int)0x8004010F));
            return value is System.Runtime.InteropServices.COMException error ? throw error : value;
        }
    }
}
