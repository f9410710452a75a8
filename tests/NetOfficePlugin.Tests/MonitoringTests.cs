/*
 * Monitoring runs on the OutlookMail source, which each test's constructor starts with a Recorder
 * sharing m_reports. Each test applies text change lines to the current mailbox through Change,
 * then compares the recorded reports, in order, with the URIs it expects. Dispose stops monitoring
 * before the fixture drops the shared session, and empties the excluded sources that a test may
 * add to the user settings. The retry test reaches the private session fields through reflection
 * to force Outlook to answer offline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Interop.IndexingPlugins;
using NetOffice.OutlookApi.Model;
using Priritia.Plugins.CommonPlugin;
using Priritia.Plugins.NetOfficePlugin;
using Priritia.Plugins.NetOfficePlugin.Mapi;
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed;
using Priritia.Plugins.NetOfficePlugin.Mapi.Managed.Notifiers;
using Priritia.Plugins.NetOfficePlugin.Sources;
using SearchPlatformHost;
using Xunit;

namespace NetOfficePlugin.Tests
{
    /// <summary>
    /// Change monitoring: the host starts monitoring on the mail source, the stand-in mailbox
    /// changes, and the MAPI notifications reach the host callback as removed/modified elements.
    /// </summary>
    public class MonitoringTests : OutlookFixture
    {
        /// <summary>
        /// Shared prefix of the sample store's folder and item ids: folder ids go on with 01 and
        /// item ids with 07, each then followed by a suffix.
        /// </summary>
        private const string Id = "00000000A1B2C3D4E5F60718293A4B5C6D7E8F90";
        /// <summary>
        /// The Inbox, Sent Items and Deleted Items folder URIs, as the source reports them.
        /// </summary>
        private const string Inbox = Store + @"\" + Id + "01000002";
        private const string Sent = Store + @"\" + Id + "01000003";
        private const string Deleted = Store + @"\" + Id + "01000004";

        /// <summary>
        /// Filled by the Recorder in the order the callbacks arrive.
        /// </summary>
        private readonly List<string> m_reports = new List<string>();
        private readonly DocumentSourceMonitor m_source;

        public MonitoringTests()
        {
            var sources = new List<Plugin.SourceDescriptor>();
            new OutlookPlugin().PushInto(sources);
            // Single throws unless exactly one source has that id.
            m_source = sources.Single(s => s.SourceId == "OutlookMail").Create();
            m_source.StartMonitoring(new Recorder(m_reports), null, null);
        }

        /// <summary>
        /// Clearing ExcludedSources matters because the settings object belongs to the user
        /// configuration, so a folder left in it would stay excluded in later tests.
        /// </summary>
        public override void Dispose()
        {
            m_source.StopMonitoring();
            m_source.Dispose();
            Settings.ExcludedSources.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Looked up again on each access.
        /// </summary>
        private static Priritia.Utils.Configuration.SearchPlatformSourceSettings Settings =>
            Plugin.Services.ConfigManager.User.Engine.SearchPlatform.GetSourceFromSourceId("OutlookMail");

        [Fact]
        public void ReportsAddedAndModifiedItemsAndAddedFolders()
        {
            // A new item is reported as a modified document, and a new folder as a modification of
            // its parent source.
            Change("add-item | Inbox | IPM.Note | Budget");
            Change("modify-item | Lunch on Friday? | Body | Friday is fine.");
            Change("add-folder | Inbox | Projects");

            Assert.Equal(new[]
            {
                @"modified document " + Inbox + @"\M" + ItemId("Budget"), @"modified document " + Inbox + @"\M" + Id + "07000002", "modified source " + Inbox
            }, m_reports);
        }

        [Fact]
        public void ReportsAMoveAsARemovalThenAModificationAndADeletionAsARemoval()
        {
            // A move is reported as a removal at the old URI, then a modification at the new one
            // under a new item id.
            Change("move-item | Quarterly report | Sent Items");
            // The first delete moves the mail to Deleted Items, where it gets a new id, looked up
            // right after. The second delete removes it for good.
            Change("delete-item | Lunch on Friday?");
            string lunch = ItemId("Lunch on Friday?");
            Change("delete-item | Lunch on Friday?");
            Change("add-folder | Inbox | Projects");
            // The new subfolder's id is read before deleting it, because the removal reports carry
            // it.
            string projects = Mailbox.Current.FindFolder(Id + "01000002").Folders[0].Id;
            // Folders follow the same two-step pattern: the parent changes, the folder's URI is
            // removed, and then it goes for good from Deleted Items.
            Change("delete-folder | Projects");
            Change("delete-folder | Projects");

            Assert.Equal(new[]
            {
                @"removed document " + Inbox + @"\M" + Id + "07000001", @"modified document " + Sent + @"\M" + ItemId("Quarterly report"),
                @"removed document " + Inbox + @"\M" + Id + "07000002", @"modified document " + Deleted + @"\M" + lunch,
                @"removed document " + Deleted + @"\M" + lunch,
                "modified source " + Inbox, @"removed source " + Inbox + @"\" + projects, "modified source " + Deleted,
                @"removed source " + Deleted + @"\" + projects
            }, m_reports);
        }

        [Fact]
        public void IgnoresExcludedFoldersAndItemsOtherThanMail()
        {
            // Excluding the Inbox silences changes in it. Contacts and calendar items are not
            // mail, so only the change in Sent Items is reported.
            Settings.ExcludedSources.Add(Inbox);

            Change("modify-item | Lunch on Friday? | Body | Friday is fine.");
            Change("modify-item | Carol White | Body | Met twice.");
            Change("add-item | Calendar | IPM.Appointment | Review");
            Change("modify-item | RE: Quarterly report | Body | Thanks!");

            Assert.Equal(new[] { @"modified document " + Sent + @"\M" + Id + "07000005" }, m_reports);
        }

        [Fact]
        public void RetriesOnceOnAFreshSessionWhenOutlookIsOffline()
        {
            // A source session in the busy back-off answers offline; the retry takes a new one.
            Change("modify-item | Lunch on Friday? | Body | Friday is fine.");
            // The source's own session, read through reflection.
            var session = typeof(OutlookSource).GetField("m_session", BindingFlags.NonPublic | BindingFlags.Instance);
            object offline = session.GetValue(m_source);
            // A retry date an hour ahead puts that session in the busy back-off.
            SetRetryDate(offline);
            Change("modify-item | Lunch on Friday? | Body | Friday is better.");
            // The change still came through, on a session that replaced the offline one.
            Assert.NotSame(offline, session.GetValue(m_source));

            // Offline again after the reset: the change is dropped.
            SetRetryDate(SessionField("m_currentSession").GetValue(null));
            SetRetryDate(session.GetValue(m_source));
            Change("modify-item | Lunch on Friday? | Body | Friday is best.");

            Assert.Equal(Enumerable.Repeat(@"modified document " + Inbox + @"\M" + Id + "07000002", 2), m_reports);
        }

        [Fact]
        public void AdviseSinkTakesMapisNativeCallAndAnswersIt()
        {
            // MAPI calls OnNotify(cNotify, lpNotifications) through the sink's vtable, after the three IUnknown slots.
            var received = new List<string>();
            // A COM interface pointer for the sink, holding one reference that is released below.
            IntPtr sink = Marshal.GetComInterfaceForObject(new MapiAdviseSink((count, notifications) => received.Add(count + " " + notifications)), typeof(IMapiAdviseSink));
            try
            {
                // The first pointer-sized word of the interface is its vtable, and OnNotify sits
                // in slot 3, after QueryInterface, AddRef and Release.
                var onNotify = (NativeOnNotify)Marshal.GetDelegateForFunctionPointer(Marshal.ReadIntPtr(Marshal.ReadIntPtr(sink), 3 * IntPtr.Size), typeof(NativeOnNotify));
                // The pointer 64 is passed through as a plain number and never dereferenced; the
                // sink returns 0 and forwards both values.
                Assert.Equal(0, onNotify(sink, 1, new IntPtr(64)));
                Assert.Equal(new[] { "1 64" }, received);
            }
            finally
            {
                Marshal.Release(sink);
            }
        }

        /// <summary>
        /// Matches the stdcall signature that MAPI uses for OnNotify.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int NativeOnNotify(IntPtr sink, uint cNotify, IntPtr lpNotifications);

        [Fact]
        public void NotifiersMayBeDisposedTwice()
        {
            // The source's own notifiers are stopped first, so this instance is the only
            // registered one.
            m_source.StopMonitoring();
            using (var notifiers = new Notifiers((OutlookSource)m_source, new OutlookConfiguration()))
            {
                Assert.True(notifiers.OpenMessageStore());
                notifiers.RegisterEvents();
                // Disposed once explicitly and once more by using.
                notifiers.Dispose();
            }
        }

        private static void Change(string line)
        {
            Mailbox.Current.Apply(line);
        }

        /// <summary>
        /// Searches every folder of every store; Single throws when no item, or more than one, has
        /// that subject.
        /// </summary>
        private static string ItemId(string subject)
        {
            return Mailbox.Current.Stores.SelectMany(s => s.Root.Tree()).SelectMany(f => f.Items).Single(i => i["Subject"] == subject).Id;
        }

        private static void SetRetryDate(object session)
        {
            // Moving m_retryDate an hour ahead makes the session treat Outlook as busy until then.
            typeof(Session).GetField("m_retryDate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(session, DateTime.Now.AddHours(1));
        }

        /// <summary>
        /// The host's monitoring callback: each report as "removed|modified document|source uri".
        /// </summary>
        private sealed class Recorder : IDocumentSourceMonitorCallback
        {
            private readonly List<string> m_reports;

            public Recorder(List<string> reports)
            {
                m_reports = reports;
            }

            /// <summary>
            /// Both callbacks go through Add, so removals and modifications stay in one ordered
            /// list.
            /// </summary>
            public void OnElementRemoved(MonitoringElementType elementType, string uri) => Add("removed", elementType, uri);

            public void OnElementModified(MonitoringElementType elementType, string uri) => Add("modified", elementType, uri);

            private void Add(string change, MonitoringElementType elementType, string uri)
            {
                // Only the source element type prints "source"; every other type prints
                // "document".
                m_reports.Add(change + (elementType == MonitoringElementType.ELEMENT_TYPE_SOURCE ? " source " : " document ") + uri);
            }
        }
    }
}
