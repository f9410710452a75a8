/*
 * Runs the Outlook plugin's sources and sessions against the fixture's sample mailbox text in
 * m_sample, often after editing that XML and loading the result through UseMailbox. Sources come
 * from OutlookPlugin.PushInto and are enumerated through EnumElements into a Recorder, which plays
 * the host's callback and keeps every URI found with its info and properties. Item and entry data
 * come from GetDocumentData, and content streams are drained by Read. Session tests call
 * Session.GetSession directly and read private fields by reflection to reach the shared session
 * and its logon task. The store-filter test and the registry test undo their changes in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading.Tasks;
using Interop.GalvoviaShared;
using Interop.IndexingPlugins;
using Microsoft.Win32;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Definitions.Uri;
using Priritia.Plugins.CommonPlugin;
using Priritia.Plugins.CommonPlugin.Exceptions;
using Priritia.Plugins.NetOfficePlugin;
using Priritia.Plugins.NetOfficePlugin.Mapi;
using Priritia.Plugins.NetOfficePlugin.Sources;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using SearchPlatformHost;
using Xunit;

namespace NetOfficePlugin.Tests
{
    /// <summary>
    /// Logon, enumeration and document data through the sources, the way the host calls them,
    /// on the sample mailbox and on changed copies of it.
    /// </summary>
    public class EnumerationTests : OutlookFixture
    {
        /// <summary>
        /// URIs are built by appending backslash-separated ids to the fixture's Store URI. Item ids
        /// get an M prefix, as the added item RI1 later shows up as \R1\MRI1.
        /// </summary>
        private const string Inbox = Store + @"\00000000A1B2C3D4E5F60718293A4B5C6D7E8F9001000002";
        private const string Report = Inbox + @"\M00000000A1B2C3D4E5F60718293A4B5C6D7E8F9007000001";
        private const string Lunch = Inbox + @"\M00000000A1B2C3D4E5F60718293A4B5C6D7E8F9007000002";
        /// <summary>
        /// A GAL entry's URI is its bare entry id with no store prefix. The GAL enumeration test
        /// expects this one first among the documents.
        /// </summary>
        private const string Ann = "00000000DCA740C8C042101AB4B908002B2FE18201000000000000002F6F3D436F6E746F736F2F636E3D6173";

        [Fact]
        public void LogsOnOnceAndSharesTheSessionWithTheDefaultStoreFirst()
        {
            // The default store is the second one in this mailbox file.
            int archive = m_sample.IndexOf("  <store id=\"0000000038A1BB1005E5101AA1BB08002B2A56C200006D", StringComparison.Ordinal);
            int end = m_sample.IndexOf("  <gal>", StringComparison.Ordinal);
            int first = m_sample.IndexOf("  <store", StringComparison.Ordinal);
            // Moves the archive store's block ahead of the other stores: the text before the first
            // store, then the archive store up to <gal>, then the stores that came before it, then
            // <gal> onward. With first=100, archive=900 and end=1500, the pieces are 0..100,
            // 900..1500, 100..900 and 1500..end. This needs the archive store to be the last store
            // before <gal>.
            UseMailbox(m_sample.Substring(0, first) + m_sample.Substring(archive, end - archive) + m_sample.Substring(first, archive - first) + m_sample.Substring(end));

            using (var mail = Source("OutlookMail"))
            using (var gal = Source("GAL"))
            {
                // A shallow enumeration lists only the top-level stores. The expected names show
                // the default store first even though the file now lists the archive first.
                var stores = Enumerate(mail, false);
                Enumerate(gal, false);
                Assert.Equal("Mailbox - Ann Smith, Archive", Names(stores, stores.Sources));
                // Both sources hold one session, so one namespace object means one logon for the
                // two.
                Assert.Same(SessionOf(mail).OutlookNamespace, SessionOf(gal).OutlookNamespace);
            }
        }

        [Fact]
        public void EnumeratesEachSourceItsOwnFoldersAndItems()
        {
            // Each value is the folder names, then " | ", then the document names, in the order
            // the deep enumeration reports them.
            var expected = new Dictionary<string, string>
            {
                { "OutlookMail", "Inbox, Sent Items, Deleted Items, Drafts, Outbox, Deleted Items, 2023 | Quarterly report, Lunch on Friday?, Project kickoff, " +
                                 "Task Request: Review the budget, RE: Quarterly report, Holiday plans, Year-end party, Office move" },
                { "OutlookCalendar", "Calendar | Weekly status, Dentist, Project kickoff" },
                { "OutlookContact", "Contacts | Carol White, David Brown" },
                { "OutlookTask", "Tasks | Prepare slides, Book travel" },
                { "OutlookStickyNote", "Notes | Call the plumber, Wifi" },
            };
            // The method group binds to Enumerate(string), which opens a fresh source for each id,
            // enumerates deep and disposes the source.
            var results = expected.Keys.ToDictionary(id => id, Enumerate);
            foreach (var pair in results)
                Assert.Equal(expected[pair.Key], Names(pair.Value, pair.Value.Sources.Skip(2)) + " | " + Names(pair.Value, pair.Value.Documents));

            var mail = results["OutlookMail"];
            // An item's location is its store's display name joined to its folder path. A folder's
            // location is the store name alone.
            Assert.Equal(@"Mailbox - Ann Smith\Inbox", mail.Properties[Report]["location"]);
            Assert.Equal("IPM.Note", mail.Infos[Report].ContentType);
            Assert.Equal("Mailbox - Ann Smith", mail.Properties[Inbox]["location"]);
            Assert.Equal(true, mail.Properties[Store]["internal_isdefaultstore"]);
        }

        [Fact]
        public void EnumeratesTheGalUsersListsAndPublicFolderEntries()
        {
            // Adds a public folder entry and an SMTP entry. The expected list has the public
            // folder but not the SMTP entry.
            UseMailbox(m_sample.Replace("  </gal>",
                "<entry id=\"PF1\" Name=\"Team Files\" userType=\"olExchangePublicFolderAddressEntry\"/><entry id=\"SMTP1\" Name=\"Outsider\" userType=\"olSmtpAddressEntry\"/></gal>"));

            var found = Enumerate("GAL");

            Assert.Equal("Ann Smith, Bob Jones, Sales Team, Team Files", Names(found, found.Documents));
            Assert.Equal(Ann, found.Documents[0]);
            Assert.Equal("ann.smith@contoso.com", found.Properties[Ann]["email1"]);
            Assert.Equal("IPM.Gal", found.Infos[Ann].ContentType);
        }

        [Fact]
        public void ProvidesAnItemsContentInfoAndProperties()
        {
            using (var mail = Source("OutlookMail"))
            {
                var info = new DocumentInfo();
                var properties = new EntryPoint().CreatePropertyList();

                // Two content formats are offered, Mapi first and then the stream format.
                Assert.Equal(new[] { Mapi, StreamFormat }, mail.GetDocumentContentFormats(Report).Select(f => f.ToString()));
                // In the Mapi format the returned data is the item's URI itself, while info and
                // properties are still filled in.
                Assert.Equal(Report, mail.GetDocumentData(Report, All, info, properties, Mapi, null));
                // Asking for content only in the stream format gives an IStream with the message
                // bytes.
                var message = Read((IStream)mail.GetDocumentData(Report, ElementDataFlags.PROVIDE_CONTENT, null, null, StreamFormat, null));

                Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, message.Take(4));
                Assert.Equal("IPM.Note", info.ContentType);
                Assert.Equal(new DateTime(2024, 3, 1, 9, 20, 0), info.Date);
                Assert.Equal("Quarterly report", ToDictionary(properties)["subject"]);
                // Changing the item id's suffix gives an id absent from the mailbox, which must
                // raise not-found rather than return empty data.
                Assert.Throws<OutlookObjectNotFoundException>(() => mail.GetDocumentData(Report.Replace("7000001", "70000FF"), All, info, null, Mapi, null));
            }
        }

        [Fact]
        public void ProvidesAGalEntrysVCardInfoAndProperties()
        {
            // The added SMTP entry exists in the GAL but the source does not serve it, as the last
            // assertion checks.
            UseMailbox(m_sample.Replace("  </gal>", "<entry id=\"SMTP1\" Name=\"Outsider\" userType=\"olSmtpAddressEntry\"/></gal>"));
            using (var gal = Source("GAL"))
            {
                var info = new DocumentInfo();
                var properties = new EntryPoint().CreatePropertyList();

                var card = Encoding.UTF8.GetString(Read((IStream)gal.GetDocumentData(Ann, All, info, properties, StreamFormat, null)));

                Assert.StartsWith("BEGIN:VCARD", card);
                Assert.Contains("FN:Ann Smith", card);
                Assert.Contains("EMAIL;TYPE=internet:ann.smith@contoso.com", card);
                Assert.Equal("IPM.Gal", info.ContentType);
                Assert.Equal("Sales Manager", ToDictionary(properties)["worktitle"]);
                // For a GAL entry the Mapi format returns the entry id, just as items return their
                // URI.
                Assert.Equal(Ann, gal.GetDocumentData(Ann, ElementDataFlags.PROVIDE_CONTENT, null, null, Mapi, null));
                Assert.Throws<OutlookObjectNotFoundException>(() => gal.GetDocumentData("00000000DEAD", All, info, null, Mapi, null));
                Assert.Throws<OutlookObjectNotFoundException>(() => gal.GetDocumentData("SMTP1", All, info, null, Mapi, null));
            }
        }

        [Fact]
        public void StoreFiltersDropNetworkPstOnlineAndPublicStores()
        {
            const string publicStore = "00000000ABAB";
            // Adds three stores: a public-folder store, a PST whose file lies on a UNC share, and
            // an Exchange mailbox store carrying an extra property.
            UseMailbox(m_sample.Replace("  <gal>",
                "<store id=\"" + publicStore + "\" name=\"Public\" type=\"olExchangePublicFolder\"><folder id=\"P1\" name=\"Public Folders\"/></store>" +
                "<store id=\"00000000CDCD\" name=\"Team\" file=\"\\\\fileserver\\share\\team.pst\"><folder id=\"T1\" name=\"Team\"/></store>" +
                "<store id=\"00000000EFEF\" name=\"Delegate\" type=\"olExchangeMailbox\"><property name=\"proptag/0x6632000B\">false</property><folder id=\"D1\" name=\"Delegate\"/></store><gal>"));
            using (var mail = Source("OutlookMail"))
            {
                // The flags below are changed on this source's configuration, and the next
                // enumeration of the same source reflects them.
                var configuration = ((OutlookSource)mail).Configuration;
                Func<string> stores = () =>
                {
                    var found = Enumerate(mail, false);
                    return Names(found, found.Sources);
                };
                try
                {
                    // With the default flags, only the public store is left out.
                    Assert.Equal("Mailbox - Ann Smith, Archive, Team, Delegate", stores());
                    // Enumerating below a filtered store fails with an OutlookException that wraps
                    // PluginNotFoundException. It does not return an empty result.
                    Assert.IsType<PluginNotFoundException>(Assert.Throws<OutlookException>(() => Enumerate(mail, false, publicStore)).InnerException);

                    configuration.IndexPublicStores = true;
                    Assert.Equal("Mailbox - Ann Smith, Archive, Public, Team, Delegate", stores());

                    // Stores without a local file (the network PST, and the Exchange ones) count as not local.
                    configuration.IndexNetworkPstStores = false;
                    Assert.Equal("Mailbox - Ann Smith, Archive", stores());

                    // Network PSTs are allowed again so that only the online-Exchange flag is
                    // tested. That flag drops both Exchange-typed stores while the default store
                    // stays first.
                    configuration.IndexNetworkPstStores = true;
                    configuration.IndexOnlineExchangeStores = false;
                    Assert.DoesNotContain("Delegate", stores());
                    Assert.DoesNotContain("Public", stores());
                    Assert.StartsWith("Mailbox - Ann Smith", stores());
                }
                finally
                {
                    // Puts back the flag values the first assertion ran under: public stores off,
                    // network PST and online Exchange on.
                    configuration.IndexPublicStores = false;
                    configuration.IndexNetworkPstStores = configuration.IndexOnlineExchangeStores = true;
                }
            }
        }

        [Fact]
        public void SkipsHiddenAndIgnoredSpecialFoldersAndFindsAddedItems()
        {
            // Inserts a hidden folder, a junk-role folder and an ordinary folder, each with one
            // item, just before the folder with id ...03, which the expected names show to be Sent
            // Items.
            UseMailbox(m_sample.Replace("      <folder id=\"00000000A1B2C3D4E5F60718293A4B5C6D7E8F9001000003\"",
                "<folder id=\"H1\" name=\"Hidden\" hidden=\"true\"><item id=\"HI1\"><Subject>Hidden mail</Subject></item></folder>" +
                "<folder id=\"J1\" name=\"Junk Email\" role=\"olFolderJunk\"><item id=\"JI1\"><Subject>Spam</Subject></item></folder>" +
                "<folder id=\"R1\" name=\"Projects\"><item id=\"RI1\"><Subject>Added later</Subject></item></folder>" +
                "<folder id=\"00000000A1B2C3D4E5F60718293A4B5C6D7E8F9001000003\""));

            var found = Enumerate("OutlookMail");

            // Hidden and Junk Email do not appear between Inbox and Sent Items. Projects does, in
            // the order it was inserted.
            Assert.Equal("Inbox, Projects, Sent Items", Names(found, found.Sources.Skip(2).Take(3)));
            // An item added to a new folder is found with the usual folder id and M-prefixed item
            // id.
            Assert.Contains(found.Documents, d => d.EndsWith(@"\R1\MRI1"));
            Assert.DoesNotContain(found.Documents, d => d.Contains("HI1") || d.Contains("JI1"));
        }

        [Fact]
        public void HeaderOnlyItemsHashDiffersFromDownloadedOnes()
        {
            // Each call opens and disposes its own source, so the second call reads the edited
            // mailbox.
            Func<IDocumentInfo> info = () =>
            {
                var documentInfo = new DocumentInfo();
                using (var mail = Source("OutlookMail"))
                    mail.GetDocumentData(Lunch, ElementDataFlags.PROVIDE_INFO, documentInfo, null, null, null);
                return documentInfo;
            };
            var headerOnly = info();
            // Removing the DownloadState element turns the same item from header-only into
            // downloaded.
            UseMailbox(m_sample.Replace("<DownloadState>olHeaderOnly</DownloadState>", ""));
            var downloaded = info();

            Assert.NotEqual(headerOnly.Hash, downloaded.Hash);
            // The date stays the same, so the download state alone changes the hash.
            Assert.Equal(headerOnly.Date, downloaded.Date);
            Assert.Equal(32, headerOnly.Hash.Length);
        }

        [Fact]
        public void LogsOnWithTheConfiguredDefaultOrRegistryProfile()
        {
            const string options = @"SOFTWARE\Microsoft\Exchange\Client\Options";
            // Removes any earlier Exchange client options so that PickLogonProfile is unset for
            // the first cases.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Exchange", false);
            UseMailbox(m_sample.Replace("profile=\"Outlook\"", "profile=\"Home\""));
            // With the default configuration, logon uses the profile the mailbox names, here Home,
            // and succeeds.
            Assert.Null(LogonError(new OutlookConfiguration()));
            // A profile name configured with the default turned off is used as given, and an
            // unknown one fails with its name in the message.
            Assert.Equal("Unknown profile: Work", LogonError(new OutlookConfiguration { MapiLogonUseDefaultProfile = false, MapiLogonProfileName = "Work" }));

            // Outlook names no default profile: the registry's DefaultProfile is used.
            UseMailbox(m_sample.Replace("profile=\"Outlook\"", "profile=\"\""));
            Assert.Equal("Unknown profile: Outlook", LogonError(new OutlookConfiguration()));

            // When Outlook prompts for the profile, none is named.
            Registry.CurrentUser.CreateSubKey(options).SetValue("PickLogonProfile", "1");
            try
            {
                Assert.Null(LogonError(new OutlookConfiguration()));
            }
            finally
            {
                // Removes the PickLogonProfile value again so later tests see no Exchange client
                // options.
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Exchange", false);
            }
        }

        [Fact]
        public void RebuildsTheSessionOnceDisposed()
        {
            // GetAvailableExistingOrCreate hands out the same shared session, so both share one
            // namespace.
            var first = Session.GetSession(Session.CreationOption.GetAvailableExistingOrCreate, null);
            var second = Session.GetSession(Session.CreationOption.GetAvailableExistingOrCreate, null);
            var shared = first.OutlookNamespace;

            first.Dispose();
            second.Dispose();
            // The static current session is disposed as well. Only with all of them gone is a new
            // namespace expected.
            Current().Dispose();
            using (var rebuilt = Session.GetSession(Session.CreationOption.GetAvailableExistingOrCreate, null))
            {
                Assert.NotSame(shared, rebuilt.OutlookNamespace);
                // The rebuilt session logs on again and lists the default store first.
                Assert.Equal("Mailbox - Ann Smith", rebuilt.GetAllStores().First().DisplayName);
            }
        }

        [Fact]
        public void AFirstLogonThatFindsOutlookBusyIsOffline()
        {
            // Injects a logon error code into the profile. A first logon that meets it surfaces as
            // OutlookOfflineException.
            UseMailbox(m_sample.Replace("profile=\"Outlook\"", "profile=\"Outlook\" logonError=\"8001010A\""));

            Assert.Throws<OutlookOfflineException>(() => Session.GetSession(Session.CreationOption.GetAvailableExistingOrCreate, null));
        }

        [Fact]
        public void AFailedLogonFailsEachRequestForTheSession()
        {
            UseMailbox(m_sample.Replace("profile=\"Outlook\"", "profile=\"Outlook\" logonError=\"80040111\""));

            // A failed logon is not kept as a usable session: each of the two requests throws
            // again.
            for (int i = 0; i < 2; i++)
                Assert.Throws<OutlookMapiException>(() => Session.GetSession(Session.CreationOption.GetAvailableExistingOrCreate, null));
        }

        [Fact]
        public void AReplacedSessionLeavesTheStoresOfItsSuccessor()
        {
            var replaced = Session.GetSession(Session.CreationOption.GetAvailableExistingOrCreate, null);
            // CreateAlways makes a new session that replaces the shared one, while `replaced`
            // still holds the old one.
            using (var current = Session.GetSession(Session.CreationOption.CreateAlways, null))
            {
                var store = current.GetDefaultStore();
                replaced.Dispose();

                // Stores taken from the successor must outlive the disposal of the session it
                // replaced.
                Assert.False(store.IsDisposed);
            }
        }

        [Fact]
        public void CollectedSourcesAndExtractorsLeaveTheSessionToTheThreadsUsingIt()
        {
            var extractors = new List<Plugin.ExtractorDescriptor>();
            new OutlookPlugin().PushInto(extractors);
            // Runs the same check for a source and for the plugin's first extractor.
            foreach (var create in new Func<object>[] { () => Source("OutlookMail"), () => extractors[0].Create() })
            {
                // Dropped undisposed while holding the last use of a session that has been replaced.
                var outlook = NamespaceOfDropped(create, out var collected);
                // Replaces the current session and disposes the new one, leaving the dropped
                // object as the old session's last user.
                Session.GetSession(Session.CreationOption.CreateAlways, null).Dispose();

                // The collection and the wait let the dropped object's finalizer run before the
                // checks.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // The finalizer thread releases none of Outlook's objects; the runtime releases them with their wrappers.
                Assert.False(collected.IsAlive);
                Assert.False(outlook.IsDisposed);
            }
        }

        [Fact]
        public void SubfoldersMayBeDisposedTwice()
        {
            // The root folder comes from parsing the fixture's Store URI as a StoreUri.
            using (var session = Session.GetSession(Session.CreationOption.GetAvailableExistingOrCreate, null))
            using (var root = session.GetFolder((StoreUri)OutlookUri.Parse(SysUri.Wrap(Store))))
            using (var folders = root.Folders)
            {
                Assert.Equal("Inbox", folders[1].Name);
                // This explicit Dispose is followed by the using block's own Dispose, and the
                // second call must not throw.
                folders.Dispose();
            }
        }

        /// <summary>
        /// Asks for content, info and properties together, as a full document request.
        /// </summary>
        private static ElementDataFlags All => ElementDataFlags.PROVIDE_CONTENT | ElementDataFlags.PROVIDE_INFO | ElementDataFlags.PROVIDE_PROPERTIES;

        /// <summary>
        /// Builds a new plugin for each call. Single throws if the id is missing or registered
        /// twice.
        /// </summary>
        private static DocumentSourceMonitor Source(string id)
        {
            var sources = new List<Plugin.SourceDescriptor>();
            new OutlookPlugin().PushInto(sources);
            return sources.Single(s => s.SourceId == id).Create();
        }

        private static Recorder Enumerate(string sourceId)
        {
            using (var source = Source(sourceId))
                return Enumerate(source);
        }

        /// <summary>
        /// Enumerates below the URI, and when deep below everything found, the way the host descends.
        /// </summary>
        private static Recorder Enumerate(DocumentSourceMonitor source, bool deep = true, string uri = null)
        {
            // A null URI enumerates from the top, which gives the stores.
            var found = new Recorder();
            source.EnumElements(uri, found, EnumerationFlags.ENUM_SOURCES | EnumerationFlags.ENUM_DOCUMENTS);
            // Sources grows while the loop runs, so sources found below are visited as well, in
            // breadth-first order. With deep false, only the top level is recorded.
            for (int i = 0; deep && i < found.Sources.Count; i++)
            {
                source.EnumElements(found.Sources[i], found, EnumerationFlags.ENUM_SOURCES | EnumerationFlags.ENUM_DOCUMENTS);
            }

            return found;
        }

        private static string Names(Recorder found, IEnumerable<string> uris)
        {
            // Throws KeyNotFoundException for any URI without recorded properties. The Recorder
            // asks for properties on every source and document, so each has them.
            return string.Join(", ", uris.Select(u => found.Properties[u]["displayname"]));
        }

        private static byte[] Read(IStream stream)
        {
            var data = new MemoryStream();
            var buffer = new byte[4096];
            // The IStream writes the number of bytes read into this unmanaged int.
            IntPtr read = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                // count starts at 1 to force the first read. Each pass appends count bytes and
                // stops after a read of 0. A 5000-byte stream reads 4096, then 904, then 0.
                for (int count = 1; count > 0; data.Write(buffer, 0, count))
                {
                    stream.Read(buffer, buffer.Length, read);
                    count = Marshal.ReadInt32(read);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(read);
            }

            return data.ToArray();
        }

        private static Dictionary<string, object> ToDictionary(IPropertyList properties)
        {
            // Keys are the property names, so a duplicate name in the list throws
            // ArgumentException.
            return Enumerable.Range(0, properties.GetCount()).ToDictionary(properties.GetName, properties.GetValue);
        }

        /// <summary>
        /// Starts a new session with the configuration and gives the logon error, if any.
        /// </summary>
        private static string LogonError(OutlookConfiguration configuration)
        {
            try
            {
                // CreateAlways forces a fresh logon with this configuration. A MAPI failure thrown
                // here is ignored because the logon task is checked below instead.
                Session.GetSession(Session.CreationOption.CreateAlways, configuration).Dispose();
            }
            catch (OutlookMapiException)
            {
            }

            // Reads the private logon task of the now-current session and waits for it to finish.
            var logon = (Task)typeof(Session).GetField("m_initializationTask", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Current());
            ((IAsyncResult)logon).AsyncWaitHandle.WaitOne();
            // Returns the message of the exception inside the task's AggregateException, or null
            // when logon succeeded.
            return logon.Exception?.InnerException.Message;
        }

        /// <summary>
        /// Creates a source or an extractor, lets it take the shared session, and drops it; gives the session's namespace.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static NetOffice.OutlookApi.NameSpace NamespaceOfDropped(Func<object> create, out WeakReference collected)
        {
            var user = create();
            collected = new WeakReference(user);
            // The created object's private Session property is read by reflection, whether it is a
            // source or an extractor.
            var session = (Session)user.GetType().GetProperty("Session", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(user);
            return session.OutlookNamespace;
        }

        private static Session SessionOf(DocumentSourceMonitor source)
        {
            // Reads the session the source holds in its private m_session field.
            return (Session)typeof(OutlookSource).GetField("m_session", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(source);
        }

        private static Session Current()
        {
            // Reads the static current session through the m_currentSession field.
            return (Session)SessionField("m_currentSession").GetValue(null);
        }

        /// <summary>
        /// The host's side of an enumeration: everything found, with its data.
        /// </summary>
        private sealed class Recorder : DocumentSourceEnumCallback
        {
            /// <summary>
            /// Source URIs in the order they were found. Enumerate walks this list while it grows.
            /// </summary>
            public List<string> Sources { get; } = new List<string>();

            public List<string> Documents { get; } = new List<string>();

            /// <summary>
            /// Properties of sources and documents, keyed by URI. A URI reported twice keeps its
            /// latest properties.
            /// </summary>
            public Dictionary<string, Dictionary<string, object>> Properties { get; } = new Dictionary<string, Dictionary<string, object>>();

            public Dictionary<string, IDocumentInfo> Infos { get; } = new Dictionary<string, IDocumentInfo>();

            /// <summary>
            /// Never cancels, so every enumeration runs to the end.
            /// </summary>
            protected override bool IsCancelled => false;

            protected override ElementDataFlags NotifySourceFound(string sourceUri)
            {
                Sources.Add(sourceUri);
                // Asking for properties makes the source follow up with NotifySourceData, which
                // fills Properties for Names.
                return ElementDataFlags.PROVIDE_PROPERTIES;
            }

            protected override void NotifySourceData(string sourceUri, IPropertyList sourceProperties)
            {
                Properties[sourceUri] = ToDictionary(sourceProperties);
            }

            protected override ElementDataFlags NotifyDocumentFound(string documentUri)
            {
                Documents.Add(documentUri);
                // Asking for info and properties makes the source follow up with
                // NotifyDocumentData.
                return ElementDataFlags.PROVIDE_INFO | ElementDataFlags.PROVIDE_PROPERTIES;
            }

            protected override void NotifyDocumentData(string documentUri, IDocumentInfo documentInfo, IPropertyList documentProperties)
            {
                Infos[documentUri] = documentInfo;
                Properties[documentUri] = ToDictionary(documentProperties);
            }
        }
    }
}
