using System;
using System.IO;
using System.Reflection;
using Priritia.Plugins.NetOfficePlugin;
using Priritia.Plugins.NetOfficePlugin.Mapi;
using SearchPlatformHost;

namespace NetOfficePlugin.Tests
{
    /// <summary>
    /// An installed and configured Outlook in the registry, the host's entry point handed to the plug-in, and the Outlook
    /// stand-in on a copy of the sample mailbox; disposing it removes them and the shared session.
    /// </summary>
    public abstract class OutlookFixture : IDisposable
    {
        /// <summary>The sample mailbox's default store.</summary>
        protected const string Store = "0000000038A1BB1005E5101AA1BB08002B2A56C20000454D534D44422E444C4C00000000A1B2C3D4E5F60718293A4B5C6D7E8F90";
        protected static readonly string Mapi = OutlookPlugin.ContentFormatMapi.ToString();
        protected static readonly string StreamFormat = Priritia.Common.Definitions.SearchPlatform.DocumentContentFormat.Stream.ToString();

        protected readonly string m_directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "outlook" + Guid.NewGuid().ToString("N"))).FullName;
        protected readonly string m_sample;
        private readonly string m_mailbox = Environment.GetEnvironmentVariable("OUTLOOK_STUB_MAILBOX");

        protected OutlookFixture()
        {
            var directory = new FileInfo(GetType().Assembly.Location).Directory;
            while (!File.Exists(Path.Combine(directory.FullName, "stubs", "NetOffice", "sample-mailbox.xml")))
                directory = directory.Parent;
            m_sample = File.ReadAllText(Path.Combine(directory.FullName, "stubs", "NetOffice", "sample-mailbox.xml"));
            OutlookRegistry.Write("16.0", m_directory);
            SetVersion((OutlookPlugin.Version)(-1));
            new OutlookPlugin().Initialize(new EntryPoint());
            UseMailbox(m_sample);
        }

        public virtual void Dispose()
        {
            ResetSession();
            OutlookRegistry.Clear();
            SetVersion((OutlookPlugin.Version)(-1));
            Environment.SetEnvironmentVariable("OUTLOOK_STUB_MAILBOX", m_mailbox);
            Directory.Delete(m_directory, true);
        }

        /// <summary>
        /// Names a mailbox file with this content to the Outlook stand-in, and drops the session logged on to the last one.
        /// </summary>
        protected string UseMailbox(string xml)
        {
            var path = Path.Combine(m_directory, Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, xml);
            Environment.SetEnvironmentVariable("OUTLOOK_STUB_MAILBOX", path);
            ResetSession();
            return path;
        }

        protected static FieldInfo SessionField(string name)
        {
            return typeof(Session).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
        }

        /// <summary>
        /// Drops the shared session and its stores, as the idle timer does, so that the next use logs on anew.
        /// </summary>
        protected static void ResetSession()
        {
            foreach (var field in new[] { "m_currentSession", "m_stores" })
            {
                (SessionField(field).GetValue(null) as IDisposable)?.Dispose();
                SessionField(field).SetValue(null, null);
            }
        }

        internal static void SetVersion(OutlookPlugin.Version version)
        {
            typeof(OutlookPlugin).GetField("m_version", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, version);
        }
    }
}
