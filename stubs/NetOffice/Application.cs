// Stand-in for the NetOffice Outlook object model (Outlook is a host program that can't run here):
// the application and its MAPI namespace, over the mailbox file named by OUTLOOK_STUB_MAILBOX.
using System;
using System.Runtime.InteropServices;
using NetOffice.OutlookApi.Enums;
using NetOffice.OutlookApi.Model;

namespace NetOffice.OutlookApi
{
    /// <summary>
    /// Outlook itself. Creating it opens the mailbox file; the mailbox root's attributes give
    /// version (default "16.0.0.0"), profile (default "Outlook"), currentUser and logonError.
    /// </summary>
    public class Application : COMObject
    {
        public Application()
            : base(null, null, Mailbox.Current)
        {
        }

        public string Version => Box.Info["version"] ?? "16.0.0.0";

        public string DefaultProfileName => Box.Info["profile"] ?? "Outlook";

        public _NameSpace GetNamespace(string type)
        {
            if (!"MAPI".Equals(type, StringComparison.OrdinalIgnoreCase))
            {
                throw new COMException("Unknown namespace type: " + type, unchecked((int)0x80070057));
            }
            return new NameSpace(this);
        }
    }

    /// <summary>The MAPI namespace: stores, folders and items by id, address book, .msg files.</summary>
    public class _NameSpace : COMObject
    {
        internal _NameSpace(COMObject parentObject)
            : base(parentObject, null)
        {
        }

        public _NameSpace Session => new NameSpace(this);

        public Store DefaultStore => new Store(this, Box.DefaultStore ?? throw Mailbox.NotFound("Default store"));

        public Stores Stores => new Stores(this);

        /// <summary>
        /// The MAPI session under this namespace: the MAPI stand-in, created by its type name as COM
        /// activation would; fails with MAPI_E_NOT_INITIALIZED when it is not there.
        /// </summary>
        public object MAPIOBJECT => Activator.CreateInstance(Type.GetType("MapiStub.MapiSession, MapiStub")
                                                             ?? throw new COMException("MAPI is not available.", unchecked((int)0x80040605)));

        /// <summary>The user of the mailbox (mailbox attribute currentUser: an address list entry id, name or address).</summary>
        public Recipient CurrentUser
        {
            get
            {
                var user = Box.Info["currentUser"];
                return CreateRecipient(Box.Resolve(user)?["Name"] ?? user ?? Box.DefaultStore?["name"]);
            }
        }

        /// <summary>Logs on to the profile; fails for another profile, or with the mailbox's logonError HRESULT.</summary>
        public void Logon(object profile = null, object password = null, object showDialog = null, object newSession = null)
        {
            var error = Box.Info["logonError"];
            if (error != null)
            {
                throw new COMException("Logon failed.", Convert.ToInt32(error, 16));
            }
            var name = profile as string;
            if (!string.IsNullOrEmpty(name) && name != (Box.Info["profile"] ?? "Outlook"))
            {
                throw new COMException("Unknown profile: " + name, unchecked((int)0x80040111));
            }
        }

        /// <summary>No folder picker can be shown here: the user cancels.</summary>
        public MAPIFolder PickFolder()
        {
            return null;
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType)
        {
            return MAPIFolder.Of(this, Mailbox.DefaultFolder(Box.DefaultStore, folderType));
        }

        public MAPIFolder GetFolderFromID(string entryIDFolder, object entryIDStore = null)
        {
            return MAPIFolder.Of(this, Box.FindFolder(entryIDFolder, entryIDStore as string));
        }

        /// <summary>The item with this entry id; without a store id it is looked up in the default store only.</summary>
        public object GetItemFromID(string entryIDItem, object entryIDStore = null)
        {
            return OutlookItem.Create(this, Box.FindItem(entryIDItem, entryIDStore as string ?? Box.DefaultStore?.Id) ?? throw Mailbox.NotFound("Item " + entryIDItem));
        }

        /// <summary>Opens a .msg file as an item that belongs to no folder.</summary>
        public object OpenSharedItem(string path)
        {
            return OutlookItem.Create(this, MsgFile.Load(path));
        }

        /// <summary>A recipient, resolved against the address list when it names an entry.</summary>
        public Recipient CreateRecipient(string recipientName)
        {
            var node = new Node();
            node["name"] = recipientName;
            return new Recipient(this, node);
        }

        public AddressEntry GetAddressEntryFromID(string id)
        {
            return new AddressEntry(this, Box.AddressList.Find(a => a.Id == id) ?? throw Mailbox.NotFound("Address entry " + id));
        }

        public AddressList GetGlobalAddressList()
        {
            return new AddressList(this);
        }
    }

    /// <summary>The MAPI namespace.</summary>
    public class NameSpace : _NameSpace
    {
        internal NameSpace(COMObject parentObject)
            : base(parentObject)
        {
        }
    }
}
