/*
 * These tests check the plug-in's registration, Outlook detection from the registry, URI parsing
 * and configuration. They do not derive from OutlookFixture, so they write the registry themselves
 * through OutlookRegistry and clean up in finally. The Outlook version is cached, so Detect resets
 * the cache before each GetOutlookVersion to make it read the registry anew. OutlookRegistry
 * writes under HKLM as well as HKCU, so these tests need rights to change the machine key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Interop.IndexingPlugins;
using Microsoft.Win32;
using Priritia.Common.Definitions.Fields;
using Priritia.Common.Definitions.Uri;
using Priritia.Plugins.NetOfficePlugin;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using SearchPlatformHost;
using Xunit;
using static Priritia.Plugins.CommonPlugin.Plugin;

namespace NetOfficePlugin.Tests
{
    /// <summary>
    /// Registration, Outlook detection, URIs and configuration.
    /// </summary>
    public class PluginTests
    {
        [Fact]
        public void RegistersTheSixSources()
        {
            var sources = new List<SourceDescriptor>();
            new OutlookPlugin().PushInto(sources);

            // Sources are registered in this order, shown as source id and topic.
            Assert.Equal(
                new[] { "OutlookCalendar/Calendar", "OutlookContact/AddressBook", "GAL/AddressBook", "OutlookMail/Messaging", "OutlookStickyNote/StickyNote", "OutlookTask/Tasks" },
                sources.Select(s => s.SourceId + "/" + s.Topic));
            // Every descriptor can create its source.
            Assert.All(sources, s => Assert.NotNull(s.Create()));
        }

        [Fact]
        public void RegistersTheSevenExtractors()
        {
            var extractors = new List<ExtractorDescriptor>();
            new OutlookPlugin().PushInto(extractors);

            // Each extractor's input content types, joined with spaces, in the order of
            // registration.
            Assert.Equal(
                new[] { "ipm.appointment", "ipm.contact ipm.distList", "ipm.gal", "ipm.note ipm.taskrequest ipm.schedule.meeting ipm.post", "ipm.stickynote", "ipm.task", ".msg" },
                extractors.Select(e => string.Join(" ", e.InputContentTypes)));
            Assert.All(extractors, e => Assert.IsAssignableFrom<IDocumentExtractor>(e.Create()));
            // The third extractor handles GAL entries and offers vCard output before plain text.
            Assert.Equal(new[] { "text/x-vcard", "text/plain" }, extractors[2].OutputContentTypes.Select(t => t.ToString()));
        }

        [Fact]
        public void DetectsTheNewestConfiguredOutlook()
        {
            // An empty temp directory standing in as the install root for both versions.
            var install = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "office" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                // Both versions are registered with the same install root and profile.
                foreach (var version in new[] { "14.0", "16.0" })
                {
                    OutlookRegistry.Write(version, install);
                }

                // A PickLogonProfile of "1" is what sets HasPromptForProfileSelectionFlag.
                Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Exchange\Client\Options").SetValue("PickLogonProfile", "1");
                // The newer version wins, and 16.0 maps to Version2016.
                Assert.Equal(OutlookPlugin.Version.Version2016, Detect());
                Assert.Equal(install, OutlookPlugin.OutlookDirectory);
                // The profile name comes from the DefaultProfile value that Write sets.
                Assert.Equal("Outlook", OutlookPlugin.GetDefaultProfileName());
                Assert.True(OutlookPlugin.HasPromptForProfileSelectionFlag);

                // Not configured while the first-run dialog is pending: the next version down wins.
                Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Office\16.0\Outlook").SetValue("FirstRunDialog", "True");
                // Version 16.0 still has its first-run dialog pending, so 14.0 wins as
                // Version2010.
                Assert.Equal(OutlookPlugin.Version.Version2010, Detect());

                // With 14.0 gone and 16.0 still unconfigured, no version qualifies and Outlook
                // counts as unavailable.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Office\14.0");
                Assert.Equal(OutlookPlugin.Version.VersionUnknown, Detect());
                Assert.False(OutlookPlugin.IsAvailable());
            }
            finally
            {
                // Cleanup leaves the directory empty, so the non-recursive Delete works, and
                // Detect caches the state found after cleanup.
                OutlookRegistry.Clear();
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Exchange", false);
                Directory.Delete(install);
                Detect();
            }
        }

        /// <summary>
        /// Each URI kind by its form: a store id alone, then folder ids joined with backslashes, an
        /// "M" prefix on the item, "|" with index/name for an attachment, and "|" with date@time
        /// for an occurrence.
        /// </summary>
        [Theory]
        [InlineData(@"S1", typeof(StoreUri))]
        [InlineData(@"S1\F1\F2", typeof(FolderUri))]
        [InlineData(@"S1\F1\MI1", typeof(ItemUri))]
        [InlineData(@"S1\F1\MI1|2/report v2.txt", typeof(AttachmentUri))]
        [InlineData(@"S1\F1\MI1|2026-01-05@09:30:00.0000000", typeof(AppointmentOccurrenceUri))]
        public void ParsesAndFormatsEachUriKind(string text, Type kind)
        {
            // Parsing and printing must round-trip to the same text.
            var uri = OutlookUri.Parse(SysUri.Wrap(text));

            Assert.IsType(kind, uri);
            Assert.Equal(text, uri.ToString());
        }

        [Fact]
        public void UriPartsAndSubDocumentIdKinds()
        {
            // The folder ids exclude the store and the item.
            var item = ItemUri.Parse(SysUri.Wrap(@"S1\F1\F2\MI1"));
            Assert.Equal(new[] { "F1", "F2" }, item.FolderIds.Select(f => f.ToString()));
            // For this item, Parent gives the store and first folder.
            Assert.Equal(@"S1\F1", item.Parent().ToString());
            // A backslash in an attachment name is kept as it is when joined.
            Assert.Equal(@"S1\F1\F2\MI1|0/a\b.txt", item.Join(new AttachmentId(0, @"a\b.txt")).ToString());

            // Only the first "/" splits the id, so "3/x/y.txt" has index 3.
            var attachment = AttachmentId.Wrap("3/x/y.txt");
            Assert.Equal(3, attachment.Index);
            // Wrap picks the id kind from its form, accepts an attachment id with an empty name,
            // and throws when it finds neither form.
            Assert.IsType<AppointmentOccurrenceId>(SubDocumentId.Wrap("2026-01-05@09:30:00.0000000"));
            Assert.IsType<AttachmentId>(SubDocumentId.Wrap("4/"));
            Assert.Throws<OutlookMapiException>(() => SubDocumentId.Wrap("no separator"));
            Assert.Equal("Id", GalItemUri.Parse(SysUri.Wrap("Id")).GalItemId.ToString());
            // With false, Parse returns null instead of throwing for a URI that is no GAL entry;
            // the default throws.
            Assert.Null(GalItemUri.Parse(SysUri.Wrap(@"S1\F1\MI1"), false));
            Assert.Throws<OutlookInvalidUriException>(() => GalItemUri.Parse(SysUri.Wrap(@"S1\F1")));
        }

        [Fact]
        public void SetConfigOnASourceAndAnExtractor()
        {
            var sources = new List<SourceDescriptor>();
            var extractors = new List<ExtractorDescriptor>();
            var plugin = new OutlookPlugin();
            plugin.PushInto(sources);
            plugin.PushInto(extractors);
            // The mail source and the last extractor, which handles .msg files.
            var mail = sources.Single(s => s.SourceId == "OutlookMail").Create();
            var msg = extractors.Last().Create();

            ((IConfigurablePlugin)mail).SetConfig(Properties("IndexPublicStores", true, "MapiLogonProfileName", "Work", "Unknown", 1));
            ((IConfigurablePlugin)msg).SetConfig(Properties("MapiLogonInteractive", false));

            // Known names set the matching configuration values, and the unknown name does not
            // stop the call.
            var mailConfiguration = ((Priritia.Plugins.NetOfficePlugin.Sources.OutlookSource)mail).Configuration;
            Assert.True(mailConfiguration.IndexPublicStores);
            Assert.Equal("Work", mailConfiguration.MapiLogonProfileName);
            Assert.False(((Priritia.Plugins.NetOfficePlugin.Extractors.OutlookExtractor)msg).Configuration.MapiLogonInteractive);
            // A newly created calendar source still has the default interactive logon, so
            // configuration is kept per instance.
            Assert.True(((Priritia.Plugins.NetOfficePlugin.Sources.OutlookSource)sources[0].Create()).Configuration.MapiLogonInteractive);

            // A wrong-typed value fails, and the entries before it stay applied.
            Assert.Throws<OutlookException>(() => ((IConfigurablePlugin)mail).SetConfig(Properties("IndexNetworkPstStores", false, "MapiLogonTimeout", "soon")));
            // The first entry took effect before the wrong-typed timeout threw.
            Assert.False(mailConfiguration.IndexNetworkPstStores);
            ((IConfigurablePlugin)mail).SetConfig(Properties("IndexPublicStores", false, "IndexNetworkPstStores", true, "MapiLogonProfileName", null));
        }

        /// <summary>
        /// Builds a host property list from name/value pairs.
        /// </summary>
        private static Interop.GalvoviaShared.IPropertyList Properties(params object[] namesAndValues)
        {
            var list = new EntryPoint().CreatePropertyList();
            // Values are taken in pairs, so an odd count would index past the end.
            for (var i = 0; i < namesAndValues.Length; i += 2)
            {
                list.Add((string)namesAndValues[i], namesAndValues[i + 1]);
            }

            return list;
        }

        private static OutlookPlugin.Version Detect()
        {
            // Clearing the cached version makes GetOutlookVersion read the registry again.
            OutlookFixture.SetVersion((OutlookPlugin.Version)(-1));
            return OutlookPlugin.GetOutlookVersion();
        }
    }

    /// <summary>
    /// Writes and removes the registry keys of an installed and configured Outlook with one profile.
    /// </summary>
    internal static class OutlookRegistry
    {
        internal static void Write(string version, string installRoot)
        {
            // Both hives use the same per-version Outlook key path.
            var key = @"SOFTWARE\Microsoft\Office\" + version + @"\Outlook";
            // The install root goes to the machine hive, and the default profile and profile key
            // to the user hive.
            Registry.LocalMachine.CreateSubKey(key + @"\InstallRoot").SetValue("Path", installRoot);
            Registry.CurrentUser.CreateSubKey(key).SetValue("DefaultProfile", "Outlook");
            // Close releases the handle of the profile key, which needs no values.
            Registry.CurrentUser.CreateSubKey(key + @"\Profiles\Outlook").Close();
        }

        internal static void Clear()
        {
            // With false, a missing key is no error, so Clear can run when nothing was written.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Office", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Office", false);
        }
    }
}
