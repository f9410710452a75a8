// Stand-in for the NetOffice Outlook object model (Outlook is a host program that can't run here):
// the mailbox data the stand-in serves, loaded from the XML file named by OUTLOOK_STUB_MAILBOX.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using NetOffice.OutlookApi.Enums;

namespace NetOffice.OutlookApi.Model
{
    /// <summary>
    /// The loaded mailbox: stores with their folder trees and items, and the global address list.
    /// The proxies read it live, so changes made here are seen by every proxy.
    /// </summary>
    public sealed class Mailbox
    {
        /// <summary>Environment variable naming the mailbox XML file.</summary>
        public const string Setting = "OUTLOOK_STUB_MAILBOX";

        /// <summary>Outlook's "no date" value.</summary>
        public static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        private static Mailbox s_current;

        public string Path { get; private set; }

        private DateTime Stamp { get; set; }

        public Node Info { get; } = new Node();

        public List<StoreNode> Stores { get; } = new List<StoreNode>();

        public List<AddressNode> AddressList { get; } = new List<AddressNode>();

        public StoreNode DefaultStore => Stores.FirstOrDefault(s => s.IsDefault) ?? Stores.FirstOrDefault();

        /// <summary>The mailbox of the file the setting names, loaded again only when the file changes.</summary>
        public static Mailbox Current
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(Setting);
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    // REGDB_E_CLASSNOTREG: what creating Outlook gives where it is not installed.
                    throw new COMException("Outlook is not available: " + Setting + " names no mailbox file.", unchecked((int)0x80040154));
                }
                lock (typeof(Mailbox))
                {
                    var stamp = File.GetLastWriteTimeUtc(path);
                    return s_current != null && s_current.Path == path && s_current.Stamp == stamp ? s_current : (s_current = Load(path));
                }
            }
        }

        public static Mailbox Load(string path)
        {
            var root = XDocument.Load(path).Root;
            var box = new Mailbox { Path = path, Stamp = File.GetLastWriteTimeUtc(path) };
            box.Info.Read(root, path);
            foreach (var s in root.Elements("store"))
            {
                var store = new StoreNode();
                store.Read(s, path);
                store.Root = FolderNode.Load(s.Element("folder"), store, null);
                box.Stores.Add(store);
            }
            foreach (var e in root.Elements("gal").Elements("entry"))
            {
                var entry = new AddressNode();
                entry.Read(e, path + "/gal");
                box.AddressList.Add(entry);
            }
            return box;
        }

        public static COMException NotFound(string what)
        {
            return new COMException(what + ": the attempted operation failed. An object could not be found.", unchecked((int)0x8004010F));
        }

        /// <summary>An entry id: "00000000" and 32 hex digits, derived from <paramref name="seed"/>.</summary>
        public static string NewId(string seed = null)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(seed ?? Guid.NewGuid().ToString()));
                return "00000000" + BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }

        public static DateTime Date(string value)
        {
            return string.IsNullOrEmpty(value) ? NoDate : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        /// <summary>An Outlook enumeration value by name ("olImportanceHigh"), name ending ("High") or number.</summary>
        public static T Parse<T>(string value, T defaultValue) where T : struct
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            var name = Enum.GetNames(typeof(T)).FirstOrDefault(n => n.EndsWith(value, StringComparison.OrdinalIgnoreCase));
            return Enum.TryParse(name ?? value, true, out T result) ? result : defaultValue;
        }

        public static string Text(DateTime value)
        {
            return value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        public FolderNode FindFolder(string entryId, string storeId = null)
        {
            var stores = storeId == null ? Stores : Stores.Where(s => string.Equals(s.Id, storeId, StringComparison.OrdinalIgnoreCase));
            return stores.SelectMany(s => s.Root.Tree()).FirstOrDefault(f => string.Equals(f.Id, entryId, StringComparison.OrdinalIgnoreCase));
        }

        public ItemNode FindItem(string entryId, string storeId = null)
        {
            var stores = storeId == null ? Stores : Stores.Where(s => string.Equals(s.Id, storeId, StringComparison.OrdinalIgnoreCase));
            return stores.SelectMany(s => s.Root.Tree()).SelectMany(f => f.Items)
                .FirstOrDefault(i => string.Equals(i.Id, entryId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Resolves a name, alias, address, SMTP address or entry id against the address list.</summary>
        public AddressNode Resolve(string key)
        {
            return string.IsNullOrEmpty(key) ? null : AddressList.FirstOrDefault(a =>
                new[] { a.Id, a["Name"], a["Alias"], a["Address"], a["PrimarySmtpAddress"] }
                    .Any(v => string.Equals(v, key, StringComparison.OrdinalIgnoreCase)));
        }

        public static FolderNode DefaultFolder(StoreNode store, OlDefaultFolders role)
        {
            return store?.Root.Tree().FirstOrDefault(f => f.Role == role);
        }

        /// <summary>Raised after each change made below, for the notifications of the MAPI stand-in.</summary>
        public event Action<MailboxChange> Changed;

        /// <summary>Adds a new item of the message class with that subject to the folder.</summary>
        public ItemNode AddItem(FolderNode folder, string messageClass, string subject)
        {
            var item = new ItemNode { Id = NewId(), Folder = folder };
            item["class"] = messageClass;
            item["Subject"] = subject;
            item["CreationTime"] = item["LastModificationTime"] = Text(DateTime.Now);
            folder.Items.Add(item);
            Raise(MailboxChange.Created, folder.Store, false, item.Id, folder.Id);
            return item;
        }

        /// <summary>Sets a field of an item (Subject, Body, ...).</summary>
        public void ModifyItem(ItemNode item, string field, string value)
        {
            item[field] = value;
            item["LastModificationTime"] = Text(DateTime.Now);
            Raise(MailboxChange.Modified, item.Folder.Store, false, item.Id, item.Folder.Id);
        }

        /// <summary>Moves an item; like MAPI, the moved item gets a new entry id.</summary>
        public void MoveItem(ItemNode item, FolderNode destination)
        {
            var old = item.Folder;
            var oldId = item.Id;
            item.Folder?.Items.Remove(item);
            item.Id = NewId();
            item.Folder = destination;
            destination.Items.Add(item);
            Raise(MailboxChange.Moved, destination.Store, false, item.Id, destination.Id, oldId, old?.Id);
        }

        /// <summary>Deletes an item: into Deleted Items, or for good when it is there already.</summary>
        public void DeleteItem(ItemNode item)
        {
            var deleted = DefaultFolder(item.Folder?.Store, OlDefaultFolders.olFolderDeletedItems);
            if (deleted != null && item.Folder != deleted)
            {
                MoveItem(item, deleted);
                return;
            }
            item.Folder?.Items.Remove(item);
            Raise(MailboxChange.Deleted, item.Folder?.Store, false, item.Id, item.Folder?.Id);
            item.Folder = null;
        }

        /// <summary>Adds a subfolder of that name to the folder.</summary>
        public FolderNode AddFolder(FolderNode parent, string name)
        {
            var folder = new FolderNode { Id = NewId(), Store = parent.Store, Parent = parent };
            folder["name"] = name;
            parent.Folders.Add(folder);
            Raise(MailboxChange.Created, parent.Store, true, folder.Id, parent.Id);
            return folder;
        }

        /// <summary>Deletes a folder: into Deleted Items (keeping its entry id), or for good when it is there already.</summary>
        public void DeleteFolder(FolderNode folder)
        {
            var deleted = DefaultFolder(folder.Store, OlDefaultFolders.olFolderDeletedItems);
            var old = folder.Parent;
            old.Folders.Remove(folder);
            if (deleted != null && !deleted.Tree().Contains(old))
            {
                folder.Parent = deleted;
                deleted.Folders.Add(folder);
                Raise(MailboxChange.Moved, folder.Store, true, folder.Id, deleted.Id, folder.Id, old.Id);
                return;
            }
            Raise(MailboxChange.Deleted, folder.Store, true, folder.Id, old.Id);
        }

        /// <summary>
        /// Applies one line of a changes file, fields separated by "|": add-item|FOLDER|CLASS|SUBJECT,
        /// modify-item|ITEM|FIELD|VALUE, move-item|ITEM|FOLDER, delete-item|ITEM, add-folder|FOLDER|NAME,
        /// delete-folder|FOLDER. Folders are named by entry id or name, items by entry id or Subject.
        /// </summary>
        public void Apply(string line)
        {
            var f = line.Split('|').Select(p => p.Trim()).ToArray();
            var all = Stores.SelectMany(s => s.Root.Tree()).ToList();
            FolderNode Folder(int i) => all.FirstOrDefault(x => x.Id == f[i] || x["name"] == f[i]) ?? throw NotFound("Folder " + f[i]);
            ItemNode Item(int i) => all.SelectMany(x => x.Items).FirstOrDefault(x => x.Id == f[i] || x["Subject"] == f[i]) ?? throw NotFound("Item " + f[i]);
            switch (f[0])
            {
                case "add-item": AddItem(Folder(1), f[2], f[3]); break;
                case "modify-item": ModifyItem(Item(1), f[2], f[3]); break;
                case "move-item": MoveItem(Item(1), Folder(2)); break;
                case "delete-item": DeleteItem(Item(1)); break;
                case "add-folder": AddFolder(Folder(1), f[2]); break;
                case "delete-folder": DeleteFolder(Folder(1)); break;
                default: throw new ArgumentException("Unknown change: " + line);
            }
        }

        private void Raise(string kind, StoreNode store, bool isFolder, string id, string parentId, string oldId = null, string oldParentId = null)
        {
            Changed?.Invoke(new MailboxChange
            {
                Kind = kind, Store = store, IsFolder = isFolder, Id = id, ParentId = parentId, OldId = oldId, OldParentId = oldParentId
            });
        }
    }

    /// <summary>
    /// A change made to the mailbox: its kind, the store, whether a folder or an item changed, its
    /// entry id and parent folder id, and for a move the ones it had before.
    /// </summary>
    public sealed class MailboxChange
    {
        public const string Created = "created";
        public const string Deleted = "deleted";
        public const string Modified = "modified";
        public const string Moved = "moved";

        public string Kind { get; set; }

        public StoreNode Store { get; set; }

        public bool IsFolder { get; set; }

        public string Id { get; set; }

        public string ParentId { get; set; }

        public string OldId { get; set; }

        public string OldParentId { get; set; }
    }

    /// <summary>
    /// A piece of mailbox data: an id, named fields (XML attributes and simple child elements, names
    /// compared without case) and MAPI properties keyed by their schema URI.
    /// </summary>
    public class Node
    {
        public const string Schema = "http://schemas.microsoft.com/mapi/";
        private const string TagSchema = Schema + "proptag/0x";
        private static readonly string[] Structure = { "store", "folder", "item", "sender", "recipient", "attachment", "property", "recurrence", "entry", "gal" };

        public string Id { get; set; }

        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public string this[string field]
        {
            get { return Fields.TryGetValue(field, out var value) ? value : null; }
            set { if (value == null) Fields.Remove(field); else Fields[field] = value; }
        }

        /// <summary>The property asked for by its schema URI, or null when it is not set.</summary>
        public virtual object GetProperty(string schemaName)
        {
            return Properties.TryGetValue(schemaName, out var value) ? value : null;
        }

        /// <summary>The "IIIITTTT" part of a proptag URI, upper case, or null.</summary>
        protected static string Tag(string schemaName)
        {
            return schemaName.StartsWith(TagSchema, StringComparison.OrdinalIgnoreCase) ? schemaName.Substring(TagSchema.Length).ToUpperInvariant() : null;
        }

        internal void Read(XElement element, string parentSeed)
        {
            foreach (var attribute in element.Attributes())
            {
                Fields[attribute.Name.LocalName] = attribute.Value;
            }
            foreach (var child in element.Elements().Where(e => !e.HasElements && !Structure.Contains(e.Name.LocalName)))
            {
                Fields[child.Name.LocalName] = child.Value;
            }
            foreach (var property in element.Elements("property"))
            {
                var name = (string)property.Attribute("name");
                Properties[name.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? name : Schema + name] = Value(property, name);
            }
            Id = this["id"] ?? Mailbox.NewId(parentSeed + "/" + element.Name + element.ElementsBeforeSelf().Count());
        }

        /// <summary>
        /// A property value, typed by its "type" attribute or by the type part of its tag
        /// (000B bool, 0003 int, 0040 date, 0102 base64 binary, 101F strings, others text); type "error"
        /// is a value that cannot be read, with its HRESULT in hex, which reading the property raises.
        /// </summary>
        private static object Value(XElement property, string name)
        {
            var last = name.Substring(name.LastIndexOf('/') + 1);
            var type = (string)property.Attribute("type")
                ?? (last.Length == 10 && name.Contains("proptag/") ? last.Substring(6) : last.Length == 8 ? last.Substring(4) : null);
            switch (type?.ToUpperInvariant())
            {
                case "BOOL":
                case "000B":
                    return property.Value == "true" || property.Value == "1";
                case "INT":
                case "0003":
                    return int.Parse(property.Value, CultureInfo.InvariantCulture);
                case "DATE":
                case "0040":
                    return Mailbox.Date(property.Value);
                case "BINARY":
                case "0102":
                    return Convert.FromBase64String(property.Value);
                case "STRINGS":
                case "101F":
                case "101E":
                    return property.Elements("v").Select(v => v.Value).ToArray();
                case "ERROR":
                    return new COMException("The property \"" + name + "\" cannot be read.", Convert.ToInt32(property.Value, 16));
                default:
                    return property.Value;
            }
        }
    }

    /// <summary>A store (mailbox, public folders, PST file): name, type, file path, default flag, root folder.</summary>
    public sealed class StoreNode : Node
    {
        public FolderNode Root { get; set; }

        public bool IsDefault => this["default"] == "true";
    }

    /// <summary>A folder: name, default-folder role, default item type, subfolders and items.</summary>
    public sealed class FolderNode : Node
    {
        public StoreNode Store { get; set; }

        public FolderNode Parent { get; set; }

        public List<FolderNode> Folders { get; } = new List<FolderNode>();

        public List<ItemNode> Items { get; } = new List<ItemNode>();

        public OlDefaultFolders? Role => this["role"] == null ? null : (OlDefaultFolders?)Mailbox.Parse(this["role"], (OlDefaultFolders)0);

        public OlItemType ItemType
        {
            get
            {
                if (this["itemType"] != null)
                {
                    return Mailbox.Parse(this["itemType"], OlItemType.olMailItem);
                }
                switch (Role)
                {
                    case OlDefaultFolders.olFolderCalendar: return OlItemType.olAppointmentItem;
                    case OlDefaultFolders.olFolderContacts: return OlItemType.olContactItem;
                    case OlDefaultFolders.olFolderTasks: return OlItemType.olTaskItem;
                    case OlDefaultFolders.olFolderNotes: return OlItemType.olNoteItem;
                    case OlDefaultFolders.olFolderJournal: return OlItemType.olJournalItem;
                }
                return Parent?.ItemType ?? OlItemType.olMailItem;
            }
        }

        public string FolderPath => Parent == null ? @"\\" + Store["name"] : Parent.FolderPath + @"\" + this["name"];

        public IEnumerable<FolderNode> Tree()
        {
            return new[] { this }.Concat(Folders.SelectMany(f => f.Tree()));
        }

        public override object GetProperty(string schemaName)
        {
            return base.GetProperty(schemaName) ?? (Tag(schemaName) == "10F4000B" ? this["hidden"] == "true" : (object)null);
        }

        internal static FolderNode Load(XElement element, StoreNode store, FolderNode parent)
        {
            var folder = new FolderNode { Store = store, Parent = parent };
            folder.Read(element, parent?.Id ?? store.Id);
            folder.Folders.AddRange(element.Elements("folder").Select(e => Load(e, store, folder)));
            folder.Items.AddRange(element.Elements("item").Select(e => ItemNode.Load(e, folder, folder.Id)));
            return folder;
        }
    }

    /// <summary>
    /// An item: message class and fields named as the Outlook properties (Subject, Body, Start, ...),
    /// sender, recipients (type 1 To/required, 2 CC/optional, 3 BCC/resource), attachments and
    /// an optional recurrence.
    /// </summary>
    public sealed class ItemNode : Node
    {
        public FolderNode Folder { get; set; }

        public string MessageClass => this["class"] ?? "IPM.Note";

        public Node Sender { get; set; }

        public List<Node> Recipients { get; } = new List<Node>();

        public List<AttachmentNode> Attachments { get; } = new List<AttachmentNode>();

        /// <summary>type (daily, weekly, monthly, yearly), interval, days (weekly: day names), end, count.</summary>
        public Node Recurrence { get; set; }

        /// <summary>Further properties of an item read from a .msg file.</summary>
        public Func<string, object> MoreProperties { get; set; }

        public string Names(int type)
        {
            return string.Join("; ", Recipients.Where(r => (r["type"] ?? "1") == type.ToString(CultureInfo.InvariantCulture)).Select(r => r["name"] ?? r["address"]));
        }

        public override object GetProperty(string schemaName)
        {
            var value = base.GetProperty(schemaName) ?? MoreProperties?.Invoke(schemaName);
            if (value != null || Sender == null)
            {
                return value;
            }
            switch (Tag(schemaName))
            {
                case "0C1A001F": return Sender["name"];
                case "0C1E001F": return Sender["addressType"] ?? "SMTP";
                case "0C1F001F": return Sender["address"];
            }
            return null;
        }

        /// <summary>The starts of a recurring appointment, from its Start on, in order.</summary>
        public IEnumerable<DateTime> Occurrences()
        {
            var first = Mailbox.Date(this["Start"]);
            var r = Recurrence;
            var interval = int.Parse(r["interval"] ?? "1", CultureInfo.InvariantCulture);
            var count = r["count"] == null ? int.MaxValue : int.Parse(r["count"], CultureInfo.InvariantCulture);
            var end = r["end"] == null ? DateTime.MaxValue.Date : Mailbox.Date(r["end"]).Date;
            var weekStart = first.Date.AddDays(-(int)first.DayOfWeek);
            for (var day = first.Date; count > 0 && day <= end; day = day.AddDays(1))
            {
                bool match;
                switch (r["type"])
                {
                    case "weekly":
                        var days = r["days"] ?? first.DayOfWeek.ToString();
                        match = days.Contains(day.DayOfWeek.ToString()) && (day - weekStart).Days / 7 % interval == 0;
                        break;
                    case "monthly":
                        match = day.Day == first.Day && ((day.Year - first.Year) * 12 + day.Month - first.Month) % interval == 0;
                        break;
                    case "yearly":
                        match = day.Month == first.Month && day.Day == first.Day && (day.Year - first.Year) % interval == 0;
                        break;
                    default:
                        match = (day - first.Date).Days % interval == 0;
                        break;
                }
                if (match)
                {
                    count--;
                    yield return day + first.TimeOfDay;
                }
            }
        }

        /// <summary>The occurrence of this recurring appointment that starts at <paramref name="start"/>.</summary>
        public ItemNode Occurrence(DateTime start)
        {
            var occurrence = new ItemNode { Id = Id, Folder = Folder, Sender = Sender, Recurrence = Recurrence };
            foreach (var field in Fields)
            {
                occurrence.Fields[field.Key] = field.Value;
            }
            occurrence["Start"] = Mailbox.Text(start);
            occurrence["End"] = Mailbox.Text(start + (Mailbox.Date(this["End"]) - Mailbox.Date(this["Start"])));
            occurrence["RecurrenceState"] = "olApptOccurrence";
            occurrence.Recipients.AddRange(Recipients);
            occurrence.Attachments.AddRange(Attachments);
            return occurrence;
        }

        internal static ItemNode Load(XElement element, FolderNode folder, string parentSeed)
        {
            var item = new ItemNode { Folder = folder };
            item.Read(element, parentSeed);
            item.Sender = Child(element.Element("sender"), item.Id);
            item.Recipients.AddRange(element.Elements("recipient").Select(e => Child(e, item.Id)));
            item.Recurrence = Child(element.Element("recurrence"), item.Id);
            foreach (var a in element.Elements("attachment"))
            {
                var attachment = new AttachmentNode { Owner = item };
                attachment.Read(a, item.Id);
                var embedded = a.Element("item");
                if (embedded != null)
                {
                    attachment.Item = Load(embedded, null, attachment.Id);
                }
                else
                {
                    attachment.Data = attachment["text"] != null ? Encoding.UTF8.GetBytes(attachment["text"]) : Convert.FromBase64String(a.Value.Trim());
                }
                item.Attachments.Add(attachment);
            }
            return item;
        }

        private static Node Child(XElement element, string seed)
        {
            if (element == null)
            {
                return null;
            }
            var node = new Node();
            node.Read(element, seed);
            return node;
        }
    }

    /// <summary>An attachment: file name, display name, type, hidden flag, and its bytes or embedded item.</summary>
    public sealed class AttachmentNode : Node
    {
        public ItemNode Owner { get; set; }

        public byte[] Data { get; set; }

        public ItemNode Item { get; set; }

        public OlAttachmentType Type => Item != null ? OlAttachmentType.olEmbeddeditem : Mailbox.Parse(this["type"], OlAttachmentType.olByValue);

        public string FileName => this["file"] ?? (Item != null ? (Item["Subject"] ?? "Untitled") + ".msg" : null);

        public override object GetProperty(string schemaName)
        {
            var value = base.GetProperty(schemaName);
            if (value != null)
            {
                return value;
            }
            switch (Tag(schemaName))
            {
                case "7FFE000B": return this["hidden"] == "true";
                case "37050003": return (int)Type;
                case "3703001F": return System.IO.Path.GetExtension(FileName);
                case "37010102": return Data;
            }
            return null;
        }
    }

    /// <summary>
    /// An address list entry: id, Name, Address, Type ("EX" by default), userType
    /// (OlAddressEntryUserType) and the ExchangeUser fields (PrimarySmtpAddress, FirstName, ...).
    /// </summary>
    public sealed class AddressNode : Node
    {
        public override object GetProperty(string schemaName)
        {
            var value = base.GetProperty(schemaName);
            if (value != null)
            {
                return value;
            }
            switch (Tag(schemaName))
            {
                case "39FE001E":
                case "39FE001F":
                    return this["PrimarySmtpAddress"];
                case "3A24001E":
                case "3A24001F":
                    return this["BusinessFaxNumber"];
            }
            return null;
        }
    }
}
