/*
 * Detects which Outlook release is installed and usable by probing registry keys from newest to
 * oldest. It caches that result and exposes it with the install directory and the default profile
 * name, and it also registers the plugin's source and extractor descriptors. For each version key,
 * IsInstalledAndConfigured combines an install-path check under HKLM with a first-run check and a
 * profile check under HKCU. Each check tries the 32-bit registry view first, and the 64-bit view
 * only on a 64-bit OS. The version and directory are static state shared by all callers, and
 * OutlookDirectory and GetDefaultProfileName both trigger detection first.
 */
using System;
using System.Collections.Generic;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Library.System.Registry;
using Priritia.Plugins.CommonPlugin;
using Priritia.Common.Logging;
using System.IO;

namespace Priritia.Plugins.NetOfficePlugin
{
    public class OutlookPlugin : Plugin
    {
        #region Content formats

        internal static readonly DocumentContentFormat ContentFormatMapi = new DocumentContentFormat("{8D165F8B-BED4-4A3A-BCC5-1EDC81602317}");
        internal static readonly DocumentContentFormat ContentFormatIStream = new DocumentContentFormat("{0000000C-0000-0000-C000-000000000046}");
        internal static readonly DocumentContentFormat ContentFormatIStorage = new DocumentContentFormat("{0000000B-0000-0000-C000-000000000046}");

        #endregion

        #region Static members

        private const string Outlook97Regkey = @"SOFTWARE\Microsoft\Office\7.0\Outlook";
        private const string Outlook98Regkey = @"SOFTWARE\Microsoft\Office\8.0\Outlook";
        private const string Outlook2000Regkey = @"SOFTWARE\Microsoft\Office\9.0\Outlook";
        private const string OutlookXPRegkey = @"SOFTWARE\Microsoft\Office\10.0\Outlook";
        private const string Outlook2003Regkey = @"SOFTWARE\Microsoft\Office\11.0\Outlook";
        private const string Outlook2007Regkey = @"SOFTWARE\Microsoft\Office\12.0\Outlook";
        private const string Outlook2010Regkey = @"SOFTWARE\Microsoft\Office\14.0\Outlook";
        private const string Outlook2013Regkey = @"SOFTWARE\Microsoft\Office\15.0\Outlook";
        private const string Outlook2016Regkey = @"SOFTWARE\Microsoft\Office\16.0\Outlook";
        private const string ExchangeClientOptionsRegkey = @"SOFTWARE\Microsoft\Exchange\Client\Options";
        /// <summary>
        /// Profile root for releases older than 2013, and the fallback location
        /// HasAtLeastOneProfile lists when a version key has no Profiles subkey.
        /// </summary>
        private const string Outlook2010AndLessProfilesPathRegkey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem";
        private const string ProfilesRegkey = "Profiles";
        private const string PickLogonProfileValue = "PickLogonProfile";
        private const string DefaultProfileValue = "DefaultProfile";
        private const string FirstRunRegValue = "FirstRunDialog";
        /// <summary>
        /// A FirstRunDialog value equal to this, compared case-insensitively, counts as configured,
        /// and so does an absent or empty value.
        /// </summary>
        private const string FirstRunValue = "False";
        private const string InstallSubkey = "InstallRoot";
        private const string PathRegkey = "Path";

        private static readonly Logger Log = LoggingFactory.GetLogger();
        /// <summary>
        /// Read once, and it gates every fallback to the 64-bit registry views, so on a 32-bit OS
        /// only the 32-bit views are consulted.
        /// </summary>
        private static readonly bool Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
        private static readonly RegistryManager CurrentUser32 = new RegistryManager(RegistryManager.BaseKeys.CurrentUser32);
        private static readonly RegistryManager CurrentUser64 = new RegistryManager(RegistryManager.BaseKeys.CurrentUser64);
        private static readonly RegistryManager LocalMachine32 = new RegistryManager(RegistryManager.BaseKeys.LocalMachine32);
        private static readonly RegistryManager LocalMachine64 = new RegistryManager(RegistryManager.BaseKeys.LocalMachine64);

        private static readonly object VersionLock = new object();
        /// <summary>
        /// Written by each IsInstalled probe. After detection it holds the accepted version's path,
        /// or null when no version is accepted.
        /// </summary>
        private static string m_installationDirectory;

        /// <summary>
        /// Sentinel outside the enum's 0..9 range meaning detection has not run yet. VersionUnknown
        /// (0) is a real, cached result meaning nothing usable was found.
        /// </summary>
        private const Version VersionNotDetermined = (Version)(-1);
        private static Version m_version = VersionNotDetermined;

        #endregion

        #region Types

        /// <summary>
        /// Values rise with release age, oldest first, so a comparison such as &gt;= Version2013
        /// selects that release and every newer one.
        /// </summary>
        public enum Version
        {
            VersionUnknown = 0,
            Version97 = 1,
            Version98 = 2,
            Version2000 = 3,
            VersionXP = 4,
            Version2003 = 5,
            Version2007 = 6,
            Version2010 = 7,
            Version2013 = 8,
            Version2016 = 9
        };

        public class InputContentTypes
        {
            public static readonly DocumentContentType DistList = new DocumentContentType("ipm.distList");
            public static readonly DocumentContentType Note = new DocumentContentType("ipm.note");
            public static readonly DocumentContentType Post = new DocumentContentType("ipm.post");
            public static readonly DocumentContentType Appointment = new DocumentContentType("ipm.appointment");
            public static readonly DocumentContentType Task = new DocumentContentType("ipm.task");
            public static readonly DocumentContentType Contact = new DocumentContentType("ipm.contact");
            public static readonly DocumentContentType Gal = new DocumentContentType("ipm.gal");
            public static readonly DocumentContentType StickyNote = new DocumentContentType("ipm.stickynote");
            public static readonly DocumentContentType TaskRequest = new DocumentContentType("ipm.taskrequest");
            public static readonly DocumentContentType
                Meeting = new DocumentContentType("ipm.schedule.meeting");
            public static readonly DocumentContentType Msg = new DocumentContentType(".msg");
        }
        public class OutputContentTypes
        {
            public static readonly DocumentContentType OutlookHtml = new DocumentContentType("outlook/html");
            public static readonly DocumentContentType MessageRfc822 = new DocumentContentType("message/rfc822");
            public static readonly DocumentContentType TextPlain = new DocumentContentType("text/plain");
            public static readonly DocumentContentType TextHtml = new DocumentContentType("text/html");
            public static readonly DocumentContentType VCardRdf = new DocumentContentType("vcard-rdf");
            public static readonly DocumentContentType TextXvCard = new DocumentContentType("text/x-vcard");
        }

        #endregion

        #region Static properties

        /// <summary>
        /// Reads the value from the 32-bit HKCU view only. "1" or any other nonzero integer gives
        /// true, "0" gives false, and a missing or non-numeric value fails TryParse and gives
        /// false.
        /// </summary>
        public static bool HasPromptForProfileSelectionFlag
        {
            get
            {
                int value;
                string strFlag = CurrentUser32.ReadString(ExchangeClientOptionsRegkey, PickLogonProfileValue, null);
                return Int32.TryParse(strFlag, out value) && Convert.ToBoolean(value);
            }
        }

        /// <summary>
        /// Calling IsAvailable makes sure detection has filled the directory field before it is
        /// returned. The result is null when no version was accepted.
        /// </summary>
        public static string OutlookDirectory
        {
            get
            {
                IsAvailable();
                return m_installationDirectory;
            }
        }

        #endregion

        #region Public Static methods

        public static bool IsAvailable()
        {
            return GetOutlookVersion() != Version.VersionUnknown;
        }

        /// <summary>
        /// Double-checked locking: the unlocked read returns the cached answer, and the re-check
        /// inside the lock stops two threads from both running detection. The first key that passes
        /// wins, so a machine where both 2010 and 2016 pass reports Version2016. A failure is
        /// cached as VersionUnknown and is not retried.
        /// </summary>
        public static Version GetOutlookVersion()
        {
            if (m_version != VersionNotDetermined)
            {
                return m_version;
            }

            lock (VersionLock)
            {
                if (m_version != VersionNotDetermined)
                {
                    return m_version;
                }

                if (IsInstalledAndConfigured(Outlook2016Regkey))
                {
                    m_version = Version.Version2016;
                }
                else if (IsInstalledAndConfigured(Outlook2013Regkey))
                {
                    m_version = Version.Version2013;
                }
                else if (IsInstalledAndConfigured(Outlook2010Regkey))
                {
                    m_version = Version.Version2010;
                }
                else if (IsInstalledAndConfigured(Outlook2007Regkey))
                {
                    m_version = Version.Version2007;
                }
                else if (IsInstalledAndConfigured(Outlook2003Regkey))
                {
                    m_version = Version.Version2003;
                }
                else if (IsInstalledAndConfigured(OutlookXPRegkey))
                {
                    m_version = Version.VersionXP;
                }
                else if (IsInstalledAndConfigured(Outlook2000Regkey))
                {
                    m_version = Version.Version2000;
                }
                else if (IsInstalledAndConfigured(Outlook98Regkey))
                {
                    m_version = Version.Version98;
                }
                else if (IsInstalledAndConfigured(Outlook97Regkey))
                {
                    m_version = Version.Version97;
                }
                else
                {
                    Log.Warn("No Outlook installation has been found!");
                    m_version = Version.VersionUnknown;
                }
                Log.ErrorFormat("Outlook path: {0}", m_installationDirectory);
                return m_version;
            }
        }

        /// <summary>
        /// Tries HKCU 32-bit, HKCU 64-bit, HKLM 32-bit, then HKLM 64-bit, with the 64-bit views
        /// only on a 64-bit OS, and returns the first non-empty name. If none succeeds, it returns
        /// what the last lookup left, which is null or an empty string.
        /// </summary>
        public static string GetDefaultProfileName()
        {
            string profileName;
            if (GetDefaultProfileName(CurrentUser32, out profileName))
            {
                return profileName;
            }

            if (Is64BitOperatingSystem &&
                GetDefaultProfileName(CurrentUser64, out profileName))
            {
                return profileName;
            }

            if (GetDefaultProfileName(LocalMachine32, out profileName))
            {
                return profileName;
            }

            if (Is64BitOperatingSystem &&
                GetDefaultProfileName(LocalMachine64, out profileName))
            {
                return profileName;
            }

            return profileName;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Each source type adds its own descriptors to the caller's list, in the order called
        /// here.
        /// </summary>
        public override void PushInto(IList<SourceDescriptor> sources)
        {
            Sources.CalendarSource.PushInto(sources);
            Sources.ContactSource.PushInto(sources);
            Sources.GalSource.PushInto(sources);
            Sources.MailSource.PushInto(sources);
            Sources.StickyNoteSource.PushInto(sources);
            Sources.TaskSource.PushInto(sources);
        }
        /// <summary>
        /// Extractors follow the same order as the sources, plus MsgExtractor, which has no
        /// counterpart in the source list.
        /// </summary>
        public override void PushInto(IList<ExtractorDescriptor> extractors)
        {
            Extractors.CalendarExtractor.PushInto(extractors);
            Extractors.ContactExtractor.PushInto(extractors);
            Extractors.GalExtractor.PushInto(extractors);
            Extractors.MailExtractor.PushInto(extractors);
            Extractors.StickyNoteExtractor.PushInto(extractors);
            Extractors.TaskExtractor.PushInto(extractors);
            Extractors.MsgExtractor.PushInto(extractors);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// All three conditions must hold, each checked in the 32-bit view and then, on a 64-bit
        /// OS, the 64-bit view. Installed means the install path exists under HKLM, configured
        /// means the version key exists under HKCU without a pending first run, and at least one
        /// profile subkey must exist.
        /// </summary>
        private static bool IsInstalledAndConfigured(string regkeyPath)
        {
            bool isInstalled = IsInstalled(LocalMachine32, regkeyPath) || (Is64BitOperatingSystem && IsInstalled(LocalMachine64, regkeyPath));
            bool isConfigured = IsConfigured(CurrentUser32, regkeyPath) || (Is64BitOperatingSystem && IsConfigured(CurrentUser64, regkeyPath));
            bool hasAtLeastOneProfile = HasAtLeastOneProfile(CurrentUser32, regkeyPath) || (Is64BitOperatingSystem && HasAtLeastOneProfile(CurrentUser64, regkeyPath));

            // These checks only log: the not-configured case takes precedence, so at most one
            // warning is written per version key.
            if (isInstalled && !isConfigured)
            {
                Log.WarnFormat(@"Outlook is installed but not configured!
Registry: {0}", regkeyPath);
            }
            else if (isInstalled && !hasAtLeastOneProfile)
            {
                Log.WarnFormat(@"Outlook is installed and configured but has no profile!
Registry: {0}", regkeyPath);
            }
            return isInstalled && isConfigured && hasAtLeastOneProfile;
        }
        /// <summary>
        /// The base key depends on the detected version: for 2016 it is the Office 16.0 Outlook key
        /// itself, and for 2010 it is the Windows Messaging Subsystem\Profiles key. It returns
        /// false only when that key is absent or no non-empty name is found.
        /// </summary>
        private static bool GetDefaultProfileName(IRegistryManager registryManager, out string profileName)
        {
            profileName = null;
            string baseProfileRegkey;
            switch (GetOutlookVersion())
            {
                case Version.Version2016:
                    baseProfileRegkey = Outlook2016Regkey;
                    break;
                case Version.Version2013:
                    baseProfileRegkey = Outlook2013Regkey;
                    break;
                default:
                    baseProfileRegkey = Path.Combine(Outlook2010AndLessProfilesPathRegkey, ProfilesRegkey);
                    break;
            }

            bool keyExists = registryManager.KeyExists(baseProfileRegkey, false);
            if (!keyExists)
            {
                return false;
            }

            profileName = registryManager.ReadString(baseProfileRegkey, DefaultProfileValue, null);
            // For 2013 and newer, DefaultProfile may sit on the Outlook key or under its Profiles
            // subkey, so a second read is made. Older releases get a single read.
            if (profileName == null &&
                GetOutlookVersion() >= Version.Version2013)
            {
                baseProfileRegkey = Path.Combine(baseProfileRegkey, ProfilesRegkey);
                profileName = registryManager.ReadString(baseProfileRegkey, DefaultProfileValue, null);
            }

            return !String.IsNullOrEmpty(profileName);
        }
        /// <summary>
        /// Reads the Path value under the version key's InstallRoot subkey, and counts the release
        /// as installed only if that directory exists on disk.
        /// </summary>
        private static bool IsInstalled(IRegistryManager localMachine, string regkeyPath)
        {
            // Reset before probing, so a failed probe clears a directory left by an earlier probe.
            m_installationDirectory = null;
            string wholeRegkeyPath = string.Format(@"{0}\{1}", regkeyPath, InstallSubkey);
            string completeRegkeyPath = string.Format(@"{0}\{1}", wholeRegkeyPath, PathRegkey);

            var path = localMachine.ReadString(wholeRegkeyPath, PathRegkey, null);
            // Directory.Exists returns false for null, so a missing Path value counts as not
            // installed without a separate check.
            bool isInstalled = Directory.Exists(path);
            var registryView = localMachine.RegistryView;
            if (isInstalled)
            {
                m_installationDirectory = path;
                Log.InfoFormat(@"NetOfficePlugin: Outlook installation path found!
Path: {0}
{1}: {2}", path, registryView, completeRegkeyPath);
                return true;
            }
            // A missing value is silent; only a value pointing at a non-existent directory
            // produces a warning.
            if (path != null)
            {
                    Log.WarnFormat(@"Outlook installation path does not exist!
Path: {0}
{1}: {2}", path, registryView, completeRegkeyPath);
            }
            return false;
        }
        /// <summary>
        /// The key must exist in this HKCU view. Then FirstRunDialog missing, empty or "false" in
        /// any case means configured, while "True" or any other text means the first-run dialog is
        /// still pending.
        /// </summary>
        private static bool IsConfigured(IRegistryManager currentUser, string regkeyPath)
        {
            if (!currentUser.KeyExists(regkeyPath, false))
            {
                return false;
            }

            string reg = currentUser.ReadString(regkeyPath, FirstRunRegValue, String.Empty);
            return (String.IsNullOrEmpty(reg) ||
                    String.Equals(reg, FirstRunValue, StringComparison.InvariantCultureIgnoreCase));
        }
        /// <summary>
        /// Looks for profile subkeys under the version key's Profiles subkey, falling back to
        /// Windows Messaging Subsystem\Profiles. For 16.0 that means ...\16.0\Outlook\Profiles
        /// first.
        /// </summary>
        private static bool HasAtLeastOneProfile(IRegistryManager currentUser, string regkeyPath)
        {

            string pathRegkey = Path.Combine(regkeyPath, ProfilesRegkey);
            bool localRegkeyExists = currentUser.KeyExists(pathRegkey, false);
            if (!localRegkeyExists)
            {
                // The fallback tests only that the Windows Messaging Subsystem key exists, then
                // lists its Profiles subkey below.
                localRegkeyExists = currentUser.KeyExists(Outlook2010AndLessProfilesPathRegkey, false);
                if (!localRegkeyExists)
                {
                    return false;
                }
                pathRegkey = Path.Combine(Outlook2010AndLessProfilesPathRegkey, ProfilesRegkey);
            }

            string[] profileNames = currentUser.GetSubKeyNames(pathRegkey, false);
            // Any subkey counts as a profile; its contents are not inspected.
            return profileNames.Length > 0;
        }

        #endregion
    }
}
