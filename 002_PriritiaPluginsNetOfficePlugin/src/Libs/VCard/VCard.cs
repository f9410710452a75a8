using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Priritia.Plugins.NetOfficePlugin.Libs.VCard
{
    /// <summary>
    /// A business card written as vCard 3.0 text. Empty values are left out.
    /// </summary>
    public class VCard
    {
        public string FormattedName { get; set; }

        public Name Name { get; set; }

        public string NickName { get; set; }

        public string Title { get; set; }

        public string Organization { get; set; }

        public string NoteText { get; set; }

        public string UID { get; set; }

        /// <summary>E-mail addresses: type and address.</summary>
        public Entries<EmailAddressType_enum> EmailAddresses { get; } = new Entries<EmailAddressType_enum>();

        /// <summary>
        /// Delivery addresses: type and the seven ADR parts (post office box, extended address,
        /// street, locality, region, postal code, country).
        /// </summary>
        public Entries<DeliveryAddressType_enum> Addresses { get; } = new Entries<DeliveryAddressType_enum>();

        /// <summary>Phone numbers: type and number.</summary>
        public Entries<PhoneNumberType_enum> PhoneNumbers { get; } = new Entries<PhoneNumberType_enum>();

        /// <summary>Writes the card to a file (UTF-8).</summary>
        public void ToFile(string path)
        {
            using (var stream = File.Create(path))
            {
                ToStream(stream);
            }
        }

        /// <summary>Writes the card to a stream (UTF-8) and leaves the stream open.</summary>
        public void ToStream(Stream stream)
        {
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            {
                writer.Write("BEGIN:VCARD\r\nVERSION:3.0\r\n");
                Write(writer, "FN", FormattedName);
                if (Name != null)
                {
                    Write(writer, "N", Name.FamilyName, Name.GivenName, Name.AdditionalNames, Name.Prefix, Name.Suffix);
                }
                Write(writer, "NICKNAME", NickName);
                Write(writer, "TITLE", Title);
                Write(writer, "ORG", Organization);
                Write(writer, "NOTE", NoteText);
                Write(writer, "UID", UID);
                foreach (var address in Addresses)
                {
                    Write(writer, "ADR" + Types((int) address.Key, "pref", "dom", "intl", "postal", "parcel", "home", "work"), address.Value);
                }
                foreach (var email in EmailAddresses)
                {
                    Write(writer, "EMAIL" + Types((int) email.Key, "pref", "internet", "x400"), email.Value);
                }
                foreach (var phone in PhoneNumbers)
                {
                    Write(writer, "TEL" + Types((int) phone.Key, "pref", "home", "msg", "work", "voice", "fax", "cell", "video", "pager", "bbs",
                                                 "modem", "car", "isdn", "pcs"), phone.Value);
                }
                writer.Write("END:VCARD\r\n");
            }
        }

        /// <summary>
        /// The TYPE parameter for the set bits of flags; bit i is names[i].
        /// </summary>
        private static string Types(int flags, params string[] names)
        {
            var types = names.Where((name, i) => (flags & (1 << i)) != 0).ToArray();
            return types.Length == 0 ? string.Empty : ";TYPE=" + string.Join(",", types);
        }

        /// <summary>
        /// Writes one property with its parts separated by ";", escaping the text; nothing when
        /// every part is empty.
        /// </summary>
        private static void Write(TextWriter writer, string property, params string[] parts)
        {
            if (parts.All(string.IsNullOrEmpty))
            {
                return;
            }
            var values = parts.Select(part => (part ?? string.Empty).Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;")
                                                                    .Replace("\r\n", "\\n").Replace("\n", "\\n"));
            writer.Write(property + ":" + string.Join(";", values) + "\r\n");
        }

        /// <summary>
        /// Typed values of one repeated property.
        /// </summary>
        public class Entries<T> : List<KeyValuePair<T, string[]>>
        {
            public void Add(T type, params string[] values)
            {
                Add(new KeyValuePair<T, string[]>(type, values));
            }
        }
    }
}
