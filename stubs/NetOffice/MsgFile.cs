// Stand-in for the NetOffice Outlook object model (Outlook is a host program that can't run here):
// what Outlook does with .msg files, done with MsgKit (writes) and MsgReader (reads).
using System;
using System.IO;
using System.Linq;
using System.Text;
using MsgKit;
using MsgKit.Enums;
using NetOffice.OutlookApi.Enums;
using NetOffice.OutlookApi.Model;
using OpenMcdf;
using Storage = MsgReader.Outlook.Storage;

namespace NetOffice.OutlookApi
{
    /// <summary>Writes mailbox items as .msg files and reads .msg files into detached items.</summary>
    internal static class MsgFile
    {
        /// <summary>
        /// Only the properties named in this method reach the file: for example, categories, a
        /// contact's second and third e-mail addresses and its company are not written. Outlook's
        /// SaveAs to a .msg file keeps every property of the item.
        /// </summary>
        public static byte[] ToBytes(ItemNode n)
        {
            var sender = new Sender(n.Sender?["address"] ?? string.Empty, n.Sender?["name"] ?? string.Empty);
            var subject = n["Subject"] ?? string.Empty;
            var kind = n.MessageClass.ToUpperInvariant();
            // MsgKit's Save is not virtual: each kind is saved through its own class.
            Email message;
            Action<Stream> save;
            if (kind.StartsWith("IPM.APPOINTMENT") || kind.StartsWith("IPM.SCHEDULE.MEETING"))
            {
                var appointment = new MsgKit.Appointment(sender, subject)
                {
                    Location = n["Location"],
                    MeetingStart = Mailbox.Date(n["Start"]),
                    MeetingEnd = Mailbox.Date(n["End"])
                };
                message = appointment;
                save = appointment.Save;
            }
            else if (kind.StartsWith("IPM.CONTACT"))
            {
                var contact = new MsgKit.Contact(sender, subject)
                {
                    GivenName = n["FirstName"], MiddleName = n["MiddleName"], SurName = n["LastName"], Title = n["JobTitle"],
                    MobileTelephoneNumber = n["MobileTelephoneNumber"], OfficeLocation = n["OfficeLocation"],
                    Email1 = n["Email1Address"] == null ? null : new Address(n["Email1Address"], subject),
                    Business = new ContactBusiness
                    {
                        Street = n["BusinessAddressStreet"], City = n["BusinessAddressCity"], State = n["BusinessAddressState"],
                        PostalCode = n["BusinessAddressPostalCode"], Country = n["BusinessAddressCountry"],
                        TelephoneNumber = n["BusinessTelephoneNumber"], FaxNumber = n["BusinessFaxNumber"], HomePage = n["BusinessHomePage"]
                    },
                    Home = new ContactHome
                    {
                        Street = n["HomeAddressStreet"], City = n["HomeAddressCity"], State = n["HomeAddressState"],
                        PostalCode = n["HomeAddressPostalCode"], Country = n["HomeAddressCountry"],
                        TelephoneNumber = n["HomeTelephoneNumber"], FaxNumber = n["HomeFaxNumber"]
                    }
                };
                message = contact;
                save = contact.Save;
            }
            else if (kind == "IPM.TASK")
            {
                var task = new MsgKit.Task(sender, subject)
                {
                    StartDate = n["StartDate"] == null ? (DateTime?)null : Mailbox.Date(n["StartDate"]),
                    DueDate = n["DueDate"] == null ? (DateTime?)null : Mailbox.Date(n["DueDate"]),
                    PercentageComplete = int.TryParse(n["PercentComplete"], out var percent) ? percent / 100.0 : 0,
                    Owner = n["Owner"],
                    Status = (MsgKit.Enums.TaskStatus)Mailbox.Parse(n["Status"], OlTaskStatus.olTaskNotStarted),
                    TeamTask = n["TeamTask"] == "true"
                };
                message = task;
                save = task.Save;
            }
            else
            {
                message = new Email(sender, subject);
                save = message.Save;
            }
            using (message)
            {
                message.BodyText = n["Body"];
                message.BodyHtml = n["HTMLBody"];
                message.Importance = (MessageImportance)Mailbox.Parse(n["Importance"], OlImportance.olImportanceNormal);
                message.SentOn = n["SentOn"] == null ? (DateTime?)null : Mailbox.Date(n["SentOn"]);
                message.ReceivedOn = n["ReceivedTime"] == null ? (DateTime?)null : Mailbox.Date(n["ReceivedTime"]);
                message.AddProperty(PropertyTags.PR_SENSITIVITY, (int)Mailbox.Parse(n["Sensitivity"], OlSensitivity.olNormal));
                foreach (var r in n.Recipients)
                {
                    var type = r["type"] == "3" ? RecipientType.Bcc : r["type"] == "2" ? RecipientType.Cc : RecipientType.To;
                    message.Recipients.AddRecipient(r["address"] ?? string.Empty, r["name"] ?? r["address"], AddressType.Smtp, type);
                }
                foreach (var a in n.Attachments)
                {
                    message.Attachments.Add(new MemoryStream(a.Data ?? ToBytes(a.Item)), a.FileName);
                }
                var stream = new MemoryStream();
                save(stream);
                SetMessageClass(stream, n.MessageClass);
                return stream.ToArray();
            }
        }

        public static void Save(ItemNode item, string path)
        {
            File.WriteAllBytes(path, ToBytes(item));
        }

        public static ItemNode Load(string path)
        {
            try
            {
                return Load(new Storage.Message(new MemoryStream(File.ReadAllBytes(path)), FileAccess.Read));
            }
            catch (Exception e) when (!(e is System.Runtime.InteropServices.COMException))
            {
                throw new System.Runtime.InteropServices.COMException("Cannot open file: " + path + ". " + e.Message, unchecked((int)0x80030002));
            }
        }

        /// <summary>MsgKit writes only its own message classes; this puts the item's class in its place.</summary>
        private static void SetMessageClass(MemoryStream stream, string messageClass)
        {
            var text = Encoding.Unicode.GetBytes(messageClass);
            using (var root = RootStorage.Open(stream, StorageModeFlags.LeaveOpen))
            {
                using (var s = root.OpenStream("__substg1.0_001A001F"))
                {
                    s.SetLength(0);
                    s.Write(text, 0, text.Length);
                }
                using (var properties = root.OpenStream("__properties_version1.0"))
                {
                    var bytes = new byte[properties.Length];
                    properties.Read(bytes, 0, bytes.Length);
                    for (var i = 32; i + 16 <= bytes.Length; i += 16)
                    {
                        if (BitConverter.ToUInt32(bytes, i) == 0x001A001F)
                        {
                            properties.Position = i + 8;
                            properties.Write(BitConverter.GetBytes(text.Length + 2), 0, 4);
                        }
                    }
                }
            }
        }

        private static ItemNode Load(Storage.Message m)
        {
            var n = new ItemNode { Id = string.Empty };
            n["class"] = m.GetMapiProperty("001A") as string;
            n["Subject"] = m.Subject;
            n["Body"] = m.GetMapiProperty("1000") as string ?? m.BodyText;
            n["HTMLBody"] = m.BodyHtml;
            n["ConversationTopic"] = m.ConversationTopic;
            n["Categories"] = m.Categories == null || m.Categories.Count == 0 ? null : string.Join(", ", m.Categories);
            n["Importance"] = m.GetMapiProperty("0017")?.ToString();
            n["Sensitivity"] = m.GetMapiProperty("0036")?.ToString();
            n["SentOn"] = Text(m.SentOn);
            n["ReceivedTime"] = Text(m.ReceivedOn);
            n["CreationTime"] = Text(m.CreationTime);
            n["LastModificationTime"] = Text(m.LastModificationTime);
            if (m.Sender != null)
            {
                n.Sender = new Node();
                n.Sender["name"] = m.Sender.DisplayName;
                n.Sender["address"] = m.Sender.Email;
                n.Sender["addressType"] = m.GetMapiProperty("0C1E") as string;
            }
            foreach (var r in m.Recipients)
            {
                var recipient = new Node();
                recipient["name"] = r.DisplayName;
                recipient["address"] = r.Email;
                recipient["type"] = r.Type == MsgReader.Outlook.RecipientType.Cc ? "2" : r.Type == MsgReader.Outlook.RecipientType.To ? "1" : "3";
                n.Recipients.Add(recipient);
            }
            foreach (var a in m.Attachments)
            {
                var attachment = new AttachmentNode { Owner = n };
                if (a is Storage.Message embedded)
                {
                    attachment.Item = Load(embedded);
                    attachment["file"] = embedded.FileName;
                }
                else if (a is Storage.Attachment file)
                {
                    attachment.Data = file.Data;
                    attachment["file"] = file.FileName;
                    attachment["hidden"] = file.Hidden ? "true" : null;
                    if (string.Equals(Path.GetExtension(file.FileName), ".msg", StringComparison.OrdinalIgnoreCase))
                    {
                        // MsgKit stores an item attachment as its .msg bytes.
                        attachment.Item = Load(new Storage.Message(new MemoryStream(file.Data), FileAccess.Read));
                    }
                }
                n.Attachments.Add(attachment);
            }
            if (m.Appointment != null)
            {
                n["Start"] = Text(m.Appointment.Start);
                n["End"] = Text(m.Appointment.End);
                n["Location"] = m.Appointment.Location;
            }
            if (m.Contact != null)
            {
                var c = m.Contact;
                n["FirstName"] = c.GivenName;
                n["MiddleName"] = c.MiddleName;
                n["LastName"] = c.SurName;
                n["JobTitle"] = c.Function;
                n["Email1Address"] = c.Email1EmailAddress;
                n["Email2Address"] = c.Email2EmailAddress;
                n["Email3Address"] = c.Email3EmailAddress;
                n["MobileTelephoneNumber"] = c.CellularTelephoneNumber;
                n["OfficeLocation"] = m.GetMapiProperty("3A19") as string;
                n["BusinessTelephoneNumber"] = c.BusinessTelephoneNumber;
                n["BusinessFaxNumber"] = c.BusinessFaxNumber;
                n["BusinessHomePage"] = c.BusinessHomePage;
                n["BusinessAddressStreet"] = c.BusinessAddressStreet;
                n["BusinessAddressCity"] = c.BusinessAddressCity;
                n["BusinessAddressState"] = c.BusinessAddressState;
                n["BusinessAddressPostalCode"] = c.BusinessAddressPostalCode;
                n["BusinessAddressCountry"] = c.BusinessAddressCountry;
                n["HomeTelephoneNumber"] = c.HomeTelephoneNumber;
                n["HomeFaxNumber"] = c.HomeFaxNumber;
                n["HomeAddressStreet"] = c.HomeAddressStreet;
                n["HomeAddressCity"] = c.HomeAddressCity;
                n["HomeAddressState"] = c.HomeAddressState;
                n["HomeAddressPostalCode"] = c.HomeAddressPostalCode;
                n["HomeAddressCountry"] = c.HomeAddressCountry;
                n["Companies"] = c.Company;
            }
            if (m.Task != null)
            {
                var t = m.Task;
                n["StartDate"] = Text(t.StartDate);
                n["DueDate"] = Text(t.DueDate);
                n["DateCompleted"] = Text(t.CompleteTime);
                n["PercentComplete"] = t.PercentageComplete == null ? null : ((int)Math.Round(t.PercentageComplete.Value * 100)).ToString();
                n["Status"] = t.Status == null ? null : ((int)t.Status.Value).ToString();
                n["Owner"] = t.Owner;
                n["Mileage"] = t.Mileage;
                n["BillingInformation"] = t.BillingInformation;
                n["Companies"] = t.Companies == null ? null : string.Join("; ", t.Companies);
            }
            // Any other proptag is read from the file itself.
            n.MoreProperties = uri =>
            {
                var tag = uri.StartsWith(Node.Schema + "proptag/0x", StringComparison.OrdinalIgnoreCase) ? uri.Substring(uri.Length - 8, 4) : null;
                return tag == null ? null : m.GetMapiProperty(tag);
            };
            return n;
        }

        private static string Text(DateTimeOffset? value)
        {
            return value == null ? null : Mailbox.Text(value.Value.LocalDateTime);
        }

        private static string Text(DateTime? value)
        {
            return value == null ? null : Mailbox.Text(value.Value);
        }
    }
}
