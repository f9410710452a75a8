/*
 * Each test runs an extractor the way the host does and then checks the properties, body, error
 * and sub-documents it produced. Extract picks the registered extractor whose input content type
 * is the longest prefix of the item's type. It writes the body into a memory stream and keeps any
 * thrown exception instead of failing. While ExtractData runs, the Extracted callback receives
 * each sub-document, asks the same extractor for its formats, and pulls its MAPI content and, when
 * offered, its stream text. Tests that need other data first hand an edited copy of the sample XML
 * to UseMailbox, which also drops the shared session so the next extraction logs on to the new
 * file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text.RegularExpressions;
using Interop.GalvoviaShared;
using Interop.IndexingPlugins;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Plugins.CommonPlugin;
using Priritia.Plugins.CommonPlugin.Exceptions;
using Priritia.Plugins.NetOfficePlugin;
using Priritia.Plugins.NetOfficePlugin.Mapi;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using SearchPlatformHost;
using Xunit;

namespace NetOfficePlugin.Tests
{
    /// <summary>
    /// Extraction of items, attachments, GAL entries and .msg files through the extractors,
    /// the way the host calls them, on the sample mailbox, changed copies of it and saved .msg files.
    /// </summary>
    public class ExtractionTests : OutlookFixture
    {
        /// <summary>
        /// Store part of the archive's URIs, used by Uri whenever the folder part is "A".
        /// </summary>
        private const string Archive = "0000000038A1BB1005E5101AA1BB08002B2A56C200006D737073742E646C6C000000000F1E2D3C4B5A69788796A5B4C3D2E1F0";
        /// <summary>
        /// The mail used by most tests, as a "folder item" pair for Uri; it carries a text
        /// attachment and an embedded message.
        /// </summary>
        private const string Report = "002 001";

        /// <summary>
        /// Each row gives an item, its message class, one property with its value as Show formats
        /// it, and the plain-text body. A row whose item ends in "|" and a date@time extracts that
        /// single occurrence of a recurring appointment.
        /// </summary>
        [Theory]
        [InlineData(Report, "IPM.Note", "category", "Finance; Important", "Hi Ann,\r\nthe Q1 report is attached.\r\nBob")]
        [InlineData(Report, "IPM.Note", "contact", "Carol White", "Hi Ann,\r\nthe Q1 report is attached.\r\nBob")]
        [InlineData("002 003", "IPM.Schedule.Meeting.Request", "meetinglocation", "Room 2", "Let's start the project.")]
        [InlineData("002 004", "IPM.TaskRequest", "thread", "Review the budget", "Please review the budget by Friday.")]
        [InlineData("A 002", "IPM.Post", "internal_contactclass", "1", "We move to the 3rd floor in January.")]
        [InlineData("007 008", "IPM.Appointment", "meetinglabel", "3", "")]
        [InlineData("007 007|2024-01-15@10:00:00.0000000", "IPM.Appointment", "periodstartdate", "2024-01-15 10:00:00", "Status round.")]
        [InlineData("008 00A", "IPM.Contact", "email1", "carol.white@fabrikam.com", "")]
        [InlineData("009 00C", "IPM.Task", "taskowner", "Ann Smith", "Slides for the kickoff.")]
        [InlineData("009 00C", "IPM.Task", "taskpercentcomplete", "50", "Slides for the kickoff.")]
        [InlineData("00A 00E", "IPM.StickyNote", "accountname", "Mailbox - Ann Smith", "Call the plumber\r\nbefore Thursday")]
        public void ExtractsEachItemKindsPropertiesAndBody(string item, string type, string property, string value, string body)
        {
            // The format defaults to MAPI, the content to the URI, and the output to text/plain.
            var extracted = Extract(Uri(item), type);

            // A null Error means ExtractData returned without throwing.
            Assert.Null(extracted.Error);
            Assert.Equal(value, extracted.Properties[property]);
            Assert.Equal(body, extracted.Body);
        }

        [Fact]
        public void RefusesHeaderOnlyItemsOtherFormatsAndWrongSubDocuments()
        {
            // The extractor throws, but properties written before the throw are still checked,
            // because Extract reads the property list after catching.
            var headerOnly = Extract(Uri("002 002"), "IPM.Note");
            Assert.IsType<OutlookNoContentException>(headerOnly.Error);
            Assert.Equal("Carol White <carol.white@fabrikam.com>", headerOnly.Properties["from"]);
            Assert.Equal("", headerOnly.Body);

            // An item offered in the Storage format is refused as an invalid argument rather than
            // read.
            Assert.IsType<PluginInvalidArgumentException>(Extract(Uri(Report), "IPM.Note", DocumentContentFormat.Storage.ToString()).Error);
            // An attachment URI handed to the mail extractor is not found as an item.
            Assert.IsType<OutlookObjectNotFoundException>(Extract(Uri(Report) + "|1/report.txt", "IPM.Note").Error);
            // This item has no occurrence at that date and time, so the sub-document is not found.
            Assert.IsType<OutlookObjectNotFoundException>(Extract(Uri("007 008|2024-03-05@15:00:00.0000000"), "IPM.Appointment").Error);
            // Here the failure is a COMException wrapped by the reported error, so the test checks
            // InnerException.
            Assert.IsType<COMException>(Extract(Uri("007 007|2024-01-09@10:00:00.0000000"), "IPM.Appointment").Error.InnerException);
            // Attachment 1 is a text file, not a saved message, so the .msg extractor finds
            // nothing in it; attachment 2 opens in
            // ExtractsSavedMsgFilesAndAnAttachmentGivenByItsUri.
            Assert.IsType<OutlookObjectNotFoundException>(Extract(Uri(Report) + "|1/report.txt", ".msg").Error);
        }

        [Fact]
        public void PullsEachVisibleAttachmentAndRoutesAnEmbeddedMsgBack()
        {
            var extracted = Extract(Uri(Report), "IPM.Note");

            // Each entry is "index/file name", the content type and the format names built in
            // NotifySubDocument. The text file offers storage as well, while the embedded message
            // offers only MAPI and stream.
            Assert.Equal(new[] { "1/report.txt .txt mapi,stream,storage", "2/Q1 figures.msg .msg mapi,stream" },
                         extracted.SubDocuments.Select(s => s.Id + " " + s.Info.ContentType + " " + s.Formats));
            var report = extracted.SubDocuments[0];
            // A sub-document's MAPI content is the item URI, then "|", then the sub-document id.
            Assert.Equal(Uri(Report) + "|1/report.txt", report.Mapi.ToString());
            // Attachment text comes from the stream format and keeps its own "\n" line ends,
            // unlike the CRLF item body.
            Assert.Equal("Revenue: 42\nCosts: 17\n", report.Text);
            // Show turns the boolean into "True".
            Assert.Equal("True", report.Properties["isattachment"]);
            Assert.Equal(@"Mailbox - Ann Smith\Inbox\Quarterly report", report.Properties["location"]);

            // The embedded message goes back through the .msg extractor, with the parent item's
            // URI and, as MAPI content, the object the callback pulled for attachment 2.
            var embedded = Extract(Uri(Report), ".msg", Mapi, extracted.SubDocuments[1].Mapi);
            Assert.Equal("Q1 figures", embedded.Properties["thread"]);
            Assert.Equal("Figures as discussed.", embedded.Body);
            // Attachments of the embedded message are numbered on their own, starting again at 1.
            Assert.Equal("1/figures.csv", embedded.SubDocuments.Single().Id);
        }

        [Fact]
        public void SkipsHiddenInlineAndNonAttachments()
        {
            // Three attachments go in ahead of report.txt in the mail: one hidden, one with the
            // flag property, and one with the other property set to 0. A flagged attachment goes
            // in ahead of plan.txt in the sent mail. In the mail all three new ones are skipped,
            // but ids keep their positions, so report.txt becomes 4.
            UseMailbox(m_sample.Replace("<attachment file=\"report.txt\"",
                    "<attachment file=\"hidden.txt\" hidden=\"true\" text=\"h\"/>" +
                    "<attachment file=\"logo.png\" text=\"i\"><property name=\"proptag/0x37140003\">4</property></attachment>" +
                    "<attachment file=\"none.txt\" text=\"n\"><property name=\"proptag/0x37050003\">0</property></attachment>" +
                    "<attachment file=\"report.txt\"")
                .Replace("<attachment file=\"plan.txt\"", "<attachment file=\"inline.txt\" text=\"t\"><property name=\"proptag/0x37140003\">4</property></attachment><attachment file=\"plan.txt\""));

            // The flag marks an inline part of an HTML body only; a plain text body shows it as an attachment.
            Assert.Equal("4/report.txt, 5/Q1 figures.msg", string.Join(", ", Extract(Uri(Report), "IPM.Note").SubDocuments.Select(s => s.Id)));
            // The sent mail has a plain-text body, so its flagged attachment stays, as 1.
            Assert.Equal("1/inline.txt, 2/plan.txt", string.Join(", ", Extract(Uri("003 006"), "IPM.Note").SubDocuments.Select(s => s.Id)));
        }

        [Fact]
        public void ExtractsGalUsersAndListsAsVCards()
        {
            // GAL entries are addressed by the entry id alone, with no store or folder part; the
            // first asks for vCard output and the second uses the default text/plain.
            var ann = Extract("00000000DCA740C8C042101AB4B908002B2FE18201000000000000002F6F3D436F6E746F736F2F636E3D6173", "IPM.Gal", output: "text/x-vcard");
            var sales = Extract("00000000DCA740C8C042101AB4B908002B2FE18201000000000000002F6F3D436F6E746F736F2F636E3D7361", "IPM.Gal");

            // A GAL user yields only accountname as a property; its details go into the vCard
            // body.
            Assert.Equal(new[] { "accountname" }, ann.Properties.Keys);
            // CRLF on both sides makes each assertion match a whole vCard line.
            Assert.Contains("\r\nN:Smith;Ann;;;\r\n", ann.Body);
            Assert.Contains("\r\nTEL;TYPE=cell:+1 555 0002\r\n", ann.Body);
            Assert.Contains("\r\nTEL;TYPE=fax:+1 555 0003\r\n", ann.Body);
            Assert.Contains("\r\nEMAIL;TYPE=internet:sales@contoso.com\r\n", sales.Body);
            // A distribution list has no N line, only its address.
            Assert.DoesNotContain("\r\nN:", sales.Body);
        }

        [Fact]
        public void ExtractsSavedMsgFilesAndAnAttachmentGivenByItsUri()
        {
            // Save writes each item to the fixture's temp directory as an .msg file named after
            // the entry id.
            var holiday = Save("00000000A1B2C3D4E5F60718293A4B5C6D7E8F9007000006");
            var carol = Save("00000000A1B2C3D4E5F60718293A4B5C6D7E8F900700000A");

            // A saved file is passed with the Filename format, and its path serves as both URI and
            // content.
            var mail = Extract(holiday, ".msg", DocumentContentFormat.Filename.ToString(), holiday);
            Assert.Equal("1", mail.Properties["sensitivity"]);
            Assert.Equal("Plan attached.", mail.Body);
            // The attachment of a file-opened item still gives stream text, although its MAPI
            // content is the caught OutlookException.
            Assert.Equal("Day 1: beach\nDay 2: mountains\n", mail.SubDocuments.Single().Text);
            Assert.Equal("Carol", Extract(carol, ".msg", DocumentContentFormat.Filename.ToString(), carol).Properties["firstname"]);
            // An attachment URI that points at an embedded message opens with the default MAPI
            // format.
            Assert.Equal("Q1 figures", Extract(Uri(Report) + "|2/Q1 figures.msg", ".msg").Properties["thread"]);
            // Extraction leaves the saved file in place.
            Assert.True(File.Exists(holiday));
        }

        /// <summary>
        /// Each row puts a sensitivity and a flag status on the mail. Normal gives no sensitivity
        /// property at all, and the others give 1 to 3. NoFlag, Marked and Complete give flag 0, 1
        /// and 2.
        /// </summary>
        [Theory]
        [InlineData("Normal", "NoFlag", null, "0")]
        [InlineData("Personal", "Marked", "1", "1")]
        [InlineData("Private", "Complete", "2", "2")]
        [InlineData("Confidential", "Marked", "3", "1")]
        public void MapsSensitivityAndFlag(string sensitivity, string flag, string sensitivityValue, string flagValue)
        {
            // Every FlagStatus of Marked in the sample is replaced, and a Sensitivity element is
            // added right after it.
            UseMailbox(m_sample.Replace("<FlagStatus>Marked</FlagStatus>", "<FlagStatus>" + flag + "</FlagStatus><Sensitivity>" + sensitivity + "</Sensitivity>"));

            var properties = Extract(Uri(Report), "IPM.Note").Properties;

            // TryGetValue lets a missing property compare as null.
            Assert.Equal(sensitivityValue, properties.TryGetValue("sensitivity", out string value) ? value : null);
            Assert.Equal(flagValue, properties["flag"]);
        }

        [Fact]
        public void ResolvesSendersAndRecipientsToSmtpAddresses()
        {
            // An Exchange-style address of a list, used below as an EX sender that the extractor
            // does not turn into SMTP.
            const string sales = "/o=Contoso/ou=Exchange Administrative Group (FYDIBOHF23SPDLT)/cn=Recipients/cn=sales";
            // A CC recipient with a plain SMTP address goes in ahead of the list, and the body of
            // the item that had "See you at the party!" becomes an EX sender that is the list.
            var xml = m_sample.Replace("<recipient type=\"2\" name=\"Sales Team\"", "<recipient type=\"2\" name=\"Nobody\" address=\"nobody@example.org\"/><recipient type=\"2\" name=\"Sales Team\"")
                              .Replace("<Body>See you at the party!</Body>", "<sender name=\"Sales Team\" address=\"" + sales + "\" addressType=\"EX\"/>");
            // The replace count of 1 renames only the first sender with that name, so the task
            // request further down still resolves.
            UseMailbox(new Regex("<sender name=\"Bob Jones\"").Replace(xml, "<sender name=\"Zed Unknown\"", 1));

            var received = Extract(Uri(Report), "IPM.Note");
            var sent = Extract(Uri("003 006"), "IPM.Note").Properties;

            // The sender's entry resolves to "name <smtp address>".
            Assert.Equal("Bob Jones <bob.jones@contoso.com>", Extract(Uri("002 004"), "IPM.TaskRequest").Properties["from"]);
            // Recipients are joined with "; " by Show, in the order of the XML, and the list keeps
            // its EX address.
            Assert.Equal("Nobody <nobody@example.org>; Sales Team <" + sales + ">", received.Properties["tocc"]);
            Assert.Equal("True", received.Properties["receivedmail"]);
            // In a sent mail, from is the account's own address and to is resolved the same way.
            Assert.Equal("Ann Smith <ann.smith@contoso.com>", sent["from"]);
            Assert.Equal("Carol White <carol.white@fabrikam.com>", sent["to"]);
            Assert.Equal("True", sent["sentmail"]);
            Assert.Equal("ann.smith@contoso.com", sent["accountemail"]);

            // An unknown sender gives no "from", and leaves the item's folder usable for its attachments.
            Assert.False(received.Properties.ContainsKey("from"));
            // The attachment's location still comes out as the store, folder and subject path.
            Assert.Equal(@"Mailbox - Ann Smith\Inbox\Quarterly report", received.SubDocuments[0].Properties["location"]);

            // A sender that is no Exchange user (here a list) keeps the entry's own address.
            Assert.Equal("Sales Team <" + sales + ">", Extract(Uri("A 001"), "IPM.Note").Properties["from"]);
        }

        [Fact]
        public void ReportsAnUnreachableServerAsOffline()
        {
            // A property typed as an error is added to the mail; the extractor reports that error
            // as Outlook being offline.
            UseMailbox(m_sample.Replace("<Subject>Quarterly report</Subject>", "<Subject>Quarterly report</Subject><property name=\"proptag/0x0C1A001F\" type=\"error\">800706BA</property>"));

            Assert.IsType<OutlookOfflineException>(Extract(Uri(Report), "IPM.Note").Error);
        }

        [Fact]
        public void ChoosesTheBodyByOutputType()
        {
            // A stored HTML body is returned as it is.
            Assert.Equal("<html><body ><p>Hi Ann,</p><p>the Q1 report is attached.</p><p>Bob</p></body></html>", Extract(Uri(Report), "IPM.Note", output: "text/html").Body);
            // A plain-text mail body is wrapped in pre inside an HTML page, while the task body
            // below gets no pre.
            Assert.Equal("<html><body><pre>Thanks Bob!</pre></body></html>", Extract(Uri("003 005"), "IPM.Note", output: "text/html").Body);
            Assert.Equal("<html><body>Slides for the kickoff.</body></html>", Extract(Uri("009 00C"), "IPM.Task", output: "text/html").Body);
            // An output type the extractor does not offer fails with NotSupportedException inside
            // the reported error.
            Assert.IsType<NotSupportedException>(Extract(Uri(Report), "IPM.Note", output: "message/rfc822").Error.InnerException);
            Assert.IsType<NotSupportedException>(Extract(Uri("009 00C"), "IPM.Task", output: "text/x-vcard").Error.InnerException);
        }

        [Fact]
        public void PullsTheOccurrencesOfARecurringAppointment()
        {
            // A recurring appointment yields its occurrences as sub-documents.
            var extracted = Extract(Uri("007 007"), "IPM.Appointment");

            // The series has ten occurrences, and each offers only the MAPI format.
            Assert.Equal(10, extracted.SubDocuments.Count);
            Assert.All(extracted.SubDocuments, s => Assert.Equal("mapi", s.Formats));
            // Occurrence ids have the form date@time with seven fraction digits.
            Assert.Equal("2024-01-08@10:00:00.0000000", extracted.SubDocuments[0].Id);
            Assert.Equal("2024-03-11@10:00:00.0000000", extracted.SubDocuments[9].Id);
            // The occurrence URI is the item URI, "|" and the occurrence id.
            Assert.Equal(Uri("007 007") + "|2024-01-15@10:00:00.0000000", extracted.SubDocuments[1].Mapi.ToString());
            // The occurrence's date property is the occurrence itself, shown as "yyyy-MM-dd
            // HH:mm:ss".
            Assert.Equal("2024-01-15 10:00:00", extracted.SubDocuments[1].Properties["date"]);
        }

        /// <summary>
        /// "folder item" (the last hex digits of the sample's ids; "A" is the archive's 2023 folder), and a sub-document.
        /// </summary>
        private static string Uri(string item)
        {
            // The folder suffix is appended to the store's folder-id prefix, and the item suffix,
            // with any "|" sub-document part, to the item-id prefix after "\M". For example, "002
            // 001" gives Store, then the folder id ending 01000002, then "\M" and the item id
            // ending 07000001. "A" uses the archive's fixed folder path instead.
            var parts = item.Split(' ');
            return parts[0] == "A"
                ? Archive + @"\000000000F1E2D3C4B5A69788796A5B4C3D2E1F001000003\M000000000F1E2D3C4B5A69788796A5B4C3D2E1F007000" + parts[1]
                : Store + @"\00000000A1B2C3D4E5F60718293A4B5C6D7E8F9001000" + parts[0] + @"\M00000000A1B2C3D4E5F60718293A4B5C6D7E8F9007000" + parts[1];
        }

        /// <summary>
        /// Extracts with the extractor registered for the content type, as the host does, keeping an error instead of throwing.
        /// </summary>
        private static Extracted Extract(string uri, string type, string format = null, object content = null, string output = "text/plain")
        {
            // PushInto fills this list with one descriptor per extractor.
            var descriptors = new List<Plugin.ExtractorDescriptor>();
            new OutlookPlugin().PushInto(descriptors);
            // Matching is a case-insensitive prefix, longest first: "IPM.Schedule.Meeting.Request"
            // picks "ipm.schedule.meeting", and a type that matches nothing makes First throw.
            var extractor = (from d in descriptors
                             from t in d.InputContentTypes.Select(t => t.ToString())
                             where type.StartsWith(t, StringComparison.OrdinalIgnoreCase)
                             orderby t.Length descending
                             select d).First().Create();
            // Format and Content are kept on the callback because NotifySubDocument passes them
            // back to GetSubDocumentContentFormats.
            var extracted = new Extracted { Extractor = extractor, Format = format ?? Mapi, Content = content ?? uri };
            var properties = new EntryPoint().CreatePropertyList();
            var body = new MemoryStream();
            try
            {
                // The body goes to a ComStream over the memory stream, and the flag makes the
                // extractor report sub-documents to the callback.
                extractor.ExtractData(uri, type, extracted.Format, extracted.Content, output, new Priritia.Common.Library.COM.ComStream(body), properties, extracted,
                                      ExtractionFlags.EXTRACT_SUB_DOCUMENTS, 0);
            }
            catch (Exception e)
            {
                // Any failure, including a wrong argument, is kept so tests can check it alongside
                // the partial properties and body.
                extracted.Error = e;
            }
            finally
            {
                ((IDisposable)extractor).Dispose();
            }

            // Properties and body are read even after an error.
            extracted.Properties = Dictionary(properties);
            // Text picks the encoding from a byte order mark, and UTF-8 otherwise.
            extracted.Body = Text(body.ToArray());
            return extracted;
        }

        private string Save(string entryId)
        {
            // The directory is the fixture's temp directory, which its Dispose deletes.
            var path = Path.Combine(m_directory, entryId + ".msg");
            ((NetOffice.OutlookApi.OutlookItem)new NetOffice.OutlookApi.Application().GetNamespace("MAPI").GetItemFromID(entryId)).SaveAs(path);
            return path;
        }

        private static Dictionary<string, string> Dictionary(IPropertyList properties)
        {
            // Keys are property names, so a name written twice would make ToDictionary throw.
            return Enumerable.Range(0, properties.GetCount()).ToDictionary(properties.GetName, i => Show(properties.GetValue(i)));
        }

        private static string Show(object value)
        {
            // Dates are printed invariantly to the second, non-string sequences are joined with ";
            // ", and anything else goes through Convert.ToString, so null gives "" and true gives
            // "True".
            return value is DateTime date ? date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                 : value is IEnumerable list && !(value is string) ? string.Join("; ", list.Cast<object>())
                 : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string Text(byte[] bytes)
        {
            return new StreamReader(new MemoryStream(bytes), true).ReadToEnd();
        }

        private static byte[] Read(IStream stream)
        {
            // Read copies an IStream to its end in 4096-byte reads.
            var data = new MemoryStream();
            var buffer = new byte[4096];
            // IStream.Read reports the byte count through this unmanaged int.
            IntPtr read = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                // count starts at 1 so the body runs once. Each pass writes the bytes just read,
                // and the loop stops after a read returns 0, which adds nothing.
                for (int count = 1; count > 0; data.Write(buffer, 0, count))
                {
                    stream.Read(buffer, buffer.Length, read);
                    count = Marshal.ReadInt32(read);
                }
            }
            finally
            {
                // Freed even when Read throws.
                Marshal.FreeHGlobal(read);
            }

            return data.ToArray();
        }

        /// <summary>
        /// The host's side of an extraction: properties, body, error, and each sub-document with its info,
        /// properties, formats and content (MAPI, and a stream read as text), taken while it is pulled.
        /// </summary>
        private sealed class Extracted : DocumentExtractorCallback
        {
            /// <summary>
            /// Extractor, Format and Content are set by Extract before ExtractData, and the
            /// callback needs them to ask for sub-document formats.
            /// </summary>
            public IDocumentExtractor Extractor;
            public string Format;
            public object Content;
            /// <summary>
            /// Error, Properties and Body are filled by Extract after ExtractData returns.
            /// </summary>
            public Exception Error;
            public Dictionary<string, string> Properties;
            public string Body;
            public readonly List<SubDocument> SubDocuments = new List<SubDocument>();

            /// <summary>
            /// Called once per sub-document while ExtractData is still running, in the order the
            /// extractor reports them.
            /// </summary>
            protected override void NotifySubDocument(string subDocumentId, IDocumentInfo documentInfo, IPropertyList properties, Func<string, object> provideContent)
            {
                // Formats are asked for with the parent's format and content, not the
                // sub-document's.
                var formats = Extractor.GetSubDocumentContentFormats(subDocumentId, Format, Content);
                // Any format that is neither MAPI nor stream is shown as "storage".
                var names = formats.Select(f => f == Mapi ? "mapi" : f == StreamFormat ? "stream" : "storage");
                object mapi;
                try
                {
                    // MAPI content is pulled for every sub-document, whatever its formats.
                    mapi = provideContent(Mapi);
                }
                catch (OutlookException e)
                {
                    // An item opened from a .msg file lies in no folder, so its attachments have no MAPI URI.
                    mapi = e;
                }

                // The stream is read here, during the callback, and only when the stream format is
                // offered.
                SubDocuments.Add(new SubDocument
                {
                    Id = subDocumentId,
                    Info = documentInfo,
                    Properties = Dictionary(properties),
                    Formats = string.Join(",", names),
                    Mapi = mapi,
                    Text = formats.Contains(StreamFormat) ? Text(Read((IStream)provideContent(StreamFormat))) : null
                });
            }
        }

        /// <summary>
        /// One reported sub-document as the callback recorded it.
        /// </summary>
        private sealed class SubDocument
        {
            public string Id;
            public IDocumentInfo Info;
            public Dictionary<string, string> Properties;
            public string Formats;
            public object Mapi;
            public string Text;
        }
    }
}
