// Stand-in for the NetOffice Outlook object model (Outlook is a host program that can't run here):
// recipients and the global address list.
using System.Text;
using NetOffice.OutlookApi.Enums;
using NetOffice.OutlookApi.Model;

namespace NetOffice.OutlookApi
{
    /// <summary>The recipients of an item (1-based).</summary>
    public class Recipients : COMObject
    {
        internal Recipients(OutlookItem parentObject)
            : base(parentObject, parentObject.Data)
        {
        }

        public int Count => ((ItemNode)Data).Recipients.Count;

        public Recipient this[int index] => new Recipient(this, At(((ItemNode)Data).Recipients, index));
    }

    /// <summary>
    /// A recipient (name, address). It resolves to the address list entry its address or name names;
    /// otherwise one with an address is a one-off SMTP entry and one without is unresolved.
    /// </summary>
    public class Recipient : COMObject
    {
        internal Recipient(COMObject parentObject, Node node)
            : base(parentObject, node)
        {
        }

        private AddressNode Entry => Box.Resolve(Data["address"]) ?? Box.Resolve(Data["name"]) ?? OneOff();

        public string Name => Data["name"] ?? Data["address"];

        public string Address => Entry?["Address"];

        public string EntryID => Entry?.Id ?? string.Empty;

        public AddressEntry AddressEntry => Entry == null ? null : new AddressEntry(this, Entry);

        private AddressNode OneOff()
        {
            var address = Data["address"];
            if (string.IsNullOrEmpty(address))
            {
                return null;
            }
            var entry = new AddressNode();
            entry["Name"] = Data["name"] ?? address;
            entry["Address"] = address;
            entry["Type"] = Data["addressType"] ?? "SMTP";
            entry["userType"] = OlAddressEntryUserType.olSmtpAddressEntry.ToString();
            // The one-off provider's id followed by the address.
            var bytes = Encoding.Unicode.GetBytes(entry["Name"] + "\0" + entry["Type"] + "\0" + address + "\0");
            entry.Id = "00000000812B1FA4BEA310199D6E00DD010F5402" + System.BitConverter.ToString(bytes).Replace("-", string.Empty);
            return entry;
        }
    }

    /// <summary>An address list entry; Type is "EX" for address list entries unless given.</summary>
    public class AddressEntry : COMObject
    {
        internal AddressEntry(COMObject parentObject, AddressNode node)
            : base(parentObject, node)
        {
        }

        public AddressEntry(COMObject replacedObject)
            : base(replacedObject)
        {
        }

        public string ID => Data.Id;

        public string Name => S();

        public string Address => S();

        public string Type => S() ?? "EX";

        public OlAddressEntryUserType AddressEntryUserType => E(OlAddressEntryUserType.olExchangeUserAddressEntry, "userType");

        public object Parent => new AddressList(this);

        public _NameSpace Session => new NameSpace(this);

        public PropertyAccessor PropertyAccessor => new PropertyAccessor(this);

        public ExchangeUser GetExchangeUser()
        {
            var type = AddressEntryUserType;
            return type == OlAddressEntryUserType.olExchangeUserAddressEntry || type == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry
                ? new ExchangeUser(this, (AddressNode)Data) : null;
        }

        public ExchangeDistributionList GetExchangeDistributionList()
        {
            return AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry
                ? new ExchangeDistributionList(this, (AddressNode)Data) : null;
        }

        /// <summary>No details dialog can be shown here.</summary>
        public void Details(object hWnd = null)
        {
        }
    }

    /// <summary>An Exchange user of the address list.</summary>
    public class ExchangeUser : AddressEntry
    {
        internal ExchangeUser(COMObject parentObject, AddressNode node)
            : base(parentObject, node)
        {
        }

        public ExchangeUser(COMObject replacedObject)
            : base(replacedObject)
        {
        }

        public string PrimarySmtpAddress => S();

        public string Alias => S();

        public string FirstName => S();

        public string LastName => S();

        public string JobTitle => S();

        public string CompanyName => S();

        public string OfficeLocation => S();

        public string BusinessTelephoneNumber => S();

        public string MobileTelephoneNumber => S();

        public string StreetAddress => S();

        public string City => S();

        public string StateOrProvince => S();

        public string PostalCode => S();

        public string Comments => S();
    }

    /// <summary>An Exchange distribution list of the address list.</summary>
    public class ExchangeDistributionList : AddressEntry
    {
        internal ExchangeDistributionList(COMObject parentObject, AddressNode node)
            : base(parentObject, node)
        {
        }

        public ExchangeDistributionList(COMObject replacedObject)
            : base(replacedObject)
        {
        }

        public string PrimarySmtpAddress => S();

        public string Alias => S();

        public string Comments => S();
    }

    /// <summary>The global address list.</summary>
    public class AddressList : COMObject
    {
        internal AddressList(COMObject parentObject)
            : base(parentObject, null)
        {
        }

        public AddressEntries AddressEntries => new AddressEntries(this);
    }

    /// <summary>The entries of the global address list (1-based).</summary>
    public class AddressEntries : COMObject
    {
        internal AddressEntries(AddressList parentObject)
            : base(parentObject, null)
        {
        }

        public int Count => Box.AddressList.Count;

        public AddressEntry this[int index] => new AddressEntry(this, At(Box.AddressList, index));
    }
}
