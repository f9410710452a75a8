/*
 * Implements Windows Installer custom actions, driven through the deployment toolkit's Session,
 * that set up and tear down an installation. They write and remove entries in the 32-bit registry
 * view and under HKEY_CURRENT_USER, stamp and rewrite config files, stop running executables, run
 * the uninstaller of each edition in Cds3Editions, call COM registration entry points in connector
 * DLLs, deauthenticate a license and delete per-user data. Every public action returns NotExecuted
 * for a null session. Paths come either from installer properties such as INSTALLLOCATION or from
 * the comma-separated CustomActionData text split by GetCustomActionDataArguments. Process
 * shutdown runs GetProcessList, then GetFileNames, then GetExecutingProcessList, followed by a
 * graceful request and WaitAndKillProcess, which polls through WaitProcessExit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using Infralution.Licensing.Forms;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;

namespace CDS.CustomAction
{
    /// <summary>
    /// All the custom actions for CDS Installer.
    /// </summary>
    public static class CustomActions
    {
        /// <summary>
        /// Function pointer to the DllRegisterServer function.
        /// </summary>
        /// <returns>Returns an HRESULT value that indicates success or failure.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int DllRegisterServerDelegate();

        /// <summary>
        /// Function pointer to the DllUnregisterServer function.
        /// </summary>
        /// <returns>Returns an HRESULT value that indicates success or failure.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int DllUnregisterServerDelegate();

        /// <summary>
        /// Function pointer to the CurrentUserUnregister function.
        /// </summary>
        /// <returns>Returns an HRESULT value that indicates success or failure.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int CurrentUserUnregisterDelegate();

        /// <summary>
        /// List of the CDS 3 edition.
        /// </summary>
        public static readonly List<string> Cds3Editions = new List<string> { "Priritia", "PriritiaPro", "PriritiaCorpo" };

        /// <summary>
        /// RegistryView.Registry32 forces the 32-bit view of HKLM, so on 64-bit Windows the
        /// repair-command and install-location keys are read and written under WOW6432Node. The key
        /// is opened once, when the class is first used, and every action shares it.
        /// </summary>
        private static readonly RegistryKey LocalMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        /// <summary>
        /// Both folders are resolved once, for the account that runs the custom action.
        /// RemoveUserFiles appends the manufacturer and application folder names from
        /// CustomActionData to each of them.
        /// </summary>
        private static readonly string LocalAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private static readonly string CommonAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        /// <summary>
        /// XML parameter block handed unchanged to AuthenticatedLicenseProvider as its validation
        /// parameters in DeauthenticateInstalledLicense. This class never parses or changes the key
        /// and signature values.
        /// </summary>
        private const string AuthenticatedLicenseParameter =
            @"<AuthenticatedLicenseParameters>
                <EncryptedLicenseParameters>
                <ProductName>CDS 5</ProductName>
                <RSAKeyValue>
                    <Modulus>m4hW7GD3DIT+eLxR5FdKO7paKZxBg0RhBWTBEEuvsc4QFHCRRRuEp0/EvldSQpNnMln1DeSsfKdty+k1b3Vh81Rw2FtczR3xgKOlePgf6ltfBPUwDD+4EN/R5k4DGtG4dOzku4K3jPEQtxwiGGaWqmPmb+r66Ya2Vk8YtUfbprM=</Modulus>
                    <Exponent>AQAB</Exponent>
                </RSAKeyValue>
                <DesignSignature>kuXiBzetAAtWmdnocUF7RejMni1uGAcCdEjeM4QDTka4n1T0ab1mSzI1wO/bpJ1CLDZidnqhTzre53y4Tz+XCLsRBX3PstwOcUg7ueTz3IW8Wqh8mWMV1YcEI/6HrLSd6/LwBv23oXVSOLcIzXo4FQjChUVGYJoMVBMr561vW+c=</DesignSignature>
                <RuntimeSignature>U9icxSM5qw3oLMobNXqR2r3L6CRpeScATxPdSdnmusKQwCTwn0oW1NiRCCAdOMbcVj6WHcxJ6UWzfVNEv/qssQlX9bRSR0Lzrl8XnSJXL2dWNaYwHea8YN6P+hsRNQniXMdr8NGo4x4Z35bPvaVUzW6G4+XwYeZP0RAhzlZkcAs=</RuntimeSignature>
                <KeyStrength>7</KeyStrength>
                </EncryptedLicenseParameters>
                <AuthenticationServerURL>http://licensing.example/Licensing/AuthenticationService.asmx</AuthenticationServerURL>
                <ServerRSAKeyValue>
                <Modulus>rRUZ9GjeJ0W7llXarn94OJN47EEpxQecvYJQKZZeH3lPSuJc2upj/ckRXejhoj+0/1P68p6UmmG6hjKMOLwUYFOr1GG0gy1V1IvqXkG8/NiGUcmm8rsLm5jf+ALbB4fGDB8Ar3MOMPFhjHaokAHsPSDR3OlxBFdQ4JOg8dGtwnE=</Modulus>
                <Exponent>AQAB</Exponent>
                </ServerRSAKeyValue>
            </AuthenticatedLicenseParameters>";

        /// <summary>
        /// Bare file names that GetFileNames compares case-insensitively against the .exe files
        /// found directly in an install folder. CloseRunningApp also relaunches the first one with
        /// /shutdown.
        /// </summary>
        private const string AppExecutableName = "Priritia.DesktopSearch.exe";
        private const string OutlookConnectorExecutableName = "DesktopSearchOutlookConnector.exe";
        /// <summary>
        /// Cds3ExecutableName and Cds3ServiceName both belong to ProcessGroup.DesktopSearch3, so
        /// closing that group can target two processes in one folder.
        /// </summary>
        private const string Cds3ExecutableName = "DesktopSearch.exe";
        private const string Cds3ServiceName = "DesktopSearchService.exe";
        /// <summary>
        /// Both keys are opened under HKEY_CURRENT_USER, so RemoveStartupEntry and
        /// RemoveInternetExplorerEntry only touch values of the user the action runs as.
        /// </summary>
        private const string StartUpRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private const string InternetExplorerRegistryKey = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
        /// <summary>
        /// Polling interval in milliseconds for WaitProcessExit. The timeouts below are also in
        /// milliseconds and are used up in steps of this size, so 5000 means at most five
        /// one-second sleeps.
        /// </summary>
        private const int WaitTime = 1000;
        /// <summary>
        /// UninstallCds3Edition passes UacTimeout + WaitForUninstallTimeout = 120000 + 15000 =
        /// 135000 ms to ExecuteProcess for each uninstaller run.
        /// </summary>
        private const int UacTimeout = 120000;
        /// <summary>
        /// WaitAndKillProcess uses this wait twice, once for a graceful exit and again after Kill.
        /// One process can therefore hold an action for about 60 seconds beyond any earlier wait.
        /// </summary>
        private const int WaitForExitTimeout = 30000;
        private const int WaitForUninstallTimeout = 15000;
        /// <summary>
        /// Grace period in which a connector process may exit by itself before
        /// PluginsMethods.ShutdownOutlookConnector is called and the wait-then-kill sequence
        /// starts.
        /// </summary>
        private const int WaitBeforeClosingConnectorTimeout = 5000;
        private const string SoftwareRegistryPath = @"SOFTWARE";
        private const string DesktopSearchKeyName = "DesktopSearch";
        /// <summary>
        /// Subkey of SOFTWARE in the 32-bit view that holds the repair-command entry.
        /// DeleteCds3RepairCommand removes it again once it has no subkeys left.
        /// </summary>
        private const string DesktopSearch3KeyName = "DesktopSearch2";
        /// <summary>
        /// CreateCds3RepairCommand joins this as SOFTWARE\&lt;this name&gt;\&lt;configDir&gt; to
        /// build the value it stores.
        /// </summary>
        private const string PriritiaRegistryKeyName = "Priritia";
        private const string GlobalConfigRegistryKeyName = "GlobalConfigRegKey";
        /// <summary>
        /// DeauthenticateInstalledLicense looks for this file in the common application-data
        /// folder. It must run before DeleteCommonAppDataDirectory deletes that folder.
        /// </summary>
        private const string LicenseFileName = "LicenseFile.lic";

        /// <summary>
        /// Error icon flag (MB_ICONERROR) combined with the message type.
        /// </summary>
        private const int ErrorIconFlag = 0x10;

        /// <summary>
        /// Chooses which executable names GetFileNames accepts. DesktopSearch4AndUp maps to
        /// AppExecutableName, DesktopSearch3 to both Cds3ExecutableName and Cds3ServiceName, and
        /// OutlookConnector to OutlookConnectorExecutableName.
        /// </summary>
        private enum ProcessGroup
        {
            DesktopSearch4AndUp,
            DesktopSearch3,
            OutlookConnector,
        }
        /// <summary>
        /// Creates a CDS3 repair command.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>ERROR_SUCCESS if the command succeeds, the error code otherwise.</returns>
        [CustomAction]
        public static ActionResult CreateCds3RepairCommand(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin CreateCds3RepairCommand");

            var result = ActionResult.Success;
            // This runs outside the try. An exception here, for instance when CustomActionData has
            // no key, leaves the method without the Failure log below. Only the first
            // comma-separated argument is used.
            var configDir = GetCustomActionDataArguments(session)[0];

            try
            {
                // SOFTWARE is opened writable in the 32-bit view. If it cannot be opened, nothing
                // is written and the action still reports Success.
                RegistryKey softwareKey = LocalMachine32.OpenSubKey(SoftwareRegistryPath, true);

                if (softwareKey != null)
                {
                    // CreateSubKey opens the key when it already exists, so running the action
                    // again reuses the same keys.
                    RegistryKey wow6432DesktopSearch4RepairCommand = softwareKey.CreateSubKey(DesktopSearch3KeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (wow6432DesktopSearch4RepairCommand != null)
                    {
                        RegistryKey wow6432DesktopSearch4RepairCommandValues = wow6432DesktopSearch4RepairCommand.CreateSubKey("PriritiaCDS5", RegistryKeyPermissionCheck.ReadWriteSubTree);
                        if (wow6432DesktopSearch4RepairCommandValues != null)
                        {
                            // Path.Combine builds a registry path here, not a file path. For
                            // configDir "Cfg" the stored value is
                            // SOFTWARE\<PriritiaRegistryKeyName>\Cfg, relative to a registry root.
                            wow6432DesktopSearch4RepairCommandValues.SetValue(GlobalConfigRegistryKeyName, Path.Combine(SoftwareRegistryPath, PriritiaRegistryKeyName, configDir));
                            wow6432DesktopSearch4RepairCommandValues.Close();
                        }

                        wow6432DesktopSearch4RepairCommand.Close();
                    }

                    softwareKey.Close();
                }
            }
            catch (Exception ex)
            {
                session.Log("Error occur while creating into CDS3 repair commands !");
                session.Log(ex.ToString());
                // Any registry error, such as missing write access to HKLM, is logged with its
                // stack trace and turned into Failure.
                result = ActionResult.Failure;
            }

            session.Log("End CreateCds3RepairCommand");
            return result;
        }

        /// <summary>
        /// Deletes a CDS3 repair command.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>ERROR_SUCCESS if the command succeeds, the error code otherwise.</returns>
        [CustomAction]
        public static ActionResult DeleteCds3RepairCommand(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin DeleteCds3RepairCommand");

            var result = ActionResult.Success;

            try
            {
                // The parent is opened writable. When it does not exist there is nothing to
                // delete, and the action succeeds.
                RegistryKey desktopSearch2Key = LocalMachine32.OpenSubKey(Path.Combine(SoftwareRegistryPath, DesktopSearch3KeyName), true);
                if (desktopSearch2Key != null)
                {
                    // With throwOnMissingSubKey set to false, deleting an absent entry does
                    // nothing, so the action can run more than once.
                    desktopSearch2Key.DeleteSubKeyTree("PriritiaCDS5", false);
                    // The count is read before Close because a closed key cannot be queried. Only
                    // an empty parent is removed, so any other subkeys under it survive.
                    bool isEmpty = desktopSearch2Key.SubKeyCount == 0;
                    desktopSearch2Key.Close();
                    if (isEmpty)
                    {
                        // The parent is deleted through LocalMachine32 rather than the handle just
                        // closed, again without throwing when it is already gone.
                        LocalMachine32.DeleteSubKeyTree(Path.Combine(SoftwareRegistryPath, DesktopSearch3KeyName), false);
                    }
                }
            }
            catch (Exception ex)
            {
                session.Log("Error occur while deleting from CDS3 repair commands !");
                session.Log(ex.ToString());
                result = ActionResult.Failure;
            }

            session.Log("End DeleteCds3RepairCommand");
            return result;
        }

        /// <summary>
        /// Creates the installation timestamp.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>ERROR_SUCCESS</returns>
        [CustomAction]
        public static ActionResult CreateInstallationTimestamp(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin CreateInstallationTimestamp");

            var result = ActionResult.Success;
            try
            {
                // The first argument is concatenated, not combined, so it must end with a
                // separator. "C:\Cfg\" gives "C:\Cfg\Installed.dat", while "C:\Cfg" gives
                // "C:\CfgInstalled.dat".
                var configDir = GetCustomActionDataArguments(session)[0];
                var installedPath = configDir + "Installed.dat";
                if (!File.Exists(installedPath))
                {
                    // File.Create returns an open stream. Disposing it at once releases the handle
                    // before SetCreationTime opens the file again.
                    File.Create(installedPath).Dispose();
                }

                // The timestamp is the file's creation time, not its content. It is reset to the
                // local time on every run, even when the file already existed.
                File.SetCreationTime(installedPath, DateTime.Now);
            }
            catch (Exception ex)
            {
                session.Log("Error occur while creating installation timestamp file !");
                session.Log(ex.ToString());
                result = ActionResult.Failure;
            }

            session.Log("End CreateInstallationTimestamp");

            return result;
        }

        /// <summary>
        /// Update the configuration file.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>The result.</returns>
        [CustomAction]
        public static ActionResult UpdateConfigFile(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin UpdateConfigFile");

            try
            {
                OperatingSystem osInformations = Environment.OSVersion;

                // The rewrite only happens on NT with major version 5 and a minor version other
                // than 0, for example 5.1 or 5.2. On any other version the config file is left
                // untouched.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT && osInformations.Version.Major == 5 && osInformations.Version.Minor != 0)
                {
                    // The first CustomActionData argument is the install folder. The file edited
                    // is "<AppExecutableName>.Config" directly inside it.
                    var installDir = GetCustomActionDataArguments(session)[0];
                    var configFile = Path.Combine(installDir, AppExecutableName + ".Config");
                    var newConfigContent = new StringBuilder();

                    // The file is read and written back as ASCII, so it is expected to hold ASCII
                    // text only.
                    var lines = File.ReadAllLines(configFile, Encoding.ASCII);
                    foreach (var line in lines)
                    {
                        // On a line containing the LOCALAPPDATA token, every occurrence of the
                        // token is replaced with the USERPROFILE-based path. All other lines are
                        // copied as they are.
                        if (line.Contains("%env{LOCALAPPDATA}"))
                        {
                            var newString = line.Replace("%env{LOCALAPPDATA}", "%env{USERPROFILE}\\Local Settings\\Application Data");
                            newConfigContent.Append(newString + Environment.NewLine);
                        }
                        else
                        {
                            newConfigContent.Append(line + Environment.NewLine);
                        }
                    }

                    // Every line, the last one included, is written back followed by
                    // Environment.NewLine, so the rewritten file always ends with a line break.
                    File.WriteAllText(configFile, newConfigContent.ToString(), Encoding.ASCII);
                }
            }
            catch
            {
                // The error is logged without detail and the action still returns Success. A
                // missing or unreadable config file therefore never stops the installation.
                session.Log("Error occur while updating configuration file !");
            }
            session.Log("End UpdateConfigFile");

            return ActionResult.Success;
        }

        /// <summary>
        /// Closes the running application.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>ERROR_SUCCESS</returns>
        [CustomAction]
        public static ActionResult CloseRunningApp(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin CloseRunningApp");

            try
            {
                // The trailing backslash is trimmed because FormatCompleteProcessPath inserts its
                // own separator. "C:\App\" becomes "C:\App", giving "c:\app\<exe>" rather than a
                // doubled backslash.
                var installLocation = session["INSTALLLOCATION"].TrimEnd('\\');
                // Both lists are built before any process is asked to close. They hold only
                // processes whose executable lies directly in the install folder.
                IEnumerable<Process> desktopSearchExecutablesFound = GetProcessList(installLocation, ProcessGroup.DesktopSearch4AndUp);
                IEnumerable<Process> outlookExecutablesFound = GetProcessList(installLocation, ProcessGroup.OutlookConnector);
                foreach (var desktopSearchProcess in desktopSearchExecutablesFound)
                {
                    // A new instance of the same executable is started with /shutdown. The running
                    // instance then gets WaitForExitTimeout to exit and is killed if it is still
                    // alive.
                    var fullFileName = desktopSearchProcess.MainModule.FileName;
                    var startInfo = new ProcessStartInfo(fullFileName) { Arguments = "/shutdown" };
                    Process.Start(startInfo);
                    WaitAndKillProcess(desktopSearchProcess, session);
                }

                foreach (var connectorProcess in outlookExecutablesFound)
                {
                    // The connector gets WaitBeforeClosingConnectorTimeout to exit by itself. Only
                    // if it is still running is the shutdown request sent and WaitAndKillProcess
                    // applied.
                    WaitProcessExit(connectorProcess, WaitBeforeClosingConnectorTimeout);
                    if (!connectorProcess.HasExited)
                    {
                        PluginsMethods.ShutdownOutlookConnector(installLocation);
                        session.Log("Asked Outlook connector to shutdown gracefully: " + installLocation);
                        WaitAndKillProcess(connectorProcess, session);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends both loops at that point, for example when MainModule cannot
                // be read or the install folder cannot be listed. It is only logged, and the
                // action still returns Success.
                session.Log("Error occur while closing applications");
                session.Log(ex.Message);
            }

            session.Log("End CloseRunningApp");

            return ActionResult.Success;
        }

        /// <summary>
        /// Removes the user files.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>ERROR_SUCCESS</returns>
        [CustomAction]
        public static ActionResult RemoveUserFiles(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin RemoveUserFiles");

            try
            {
                // At least two comma-separated arguments are expected: the manufacturer name, then
                // the application folder name. "Maker,App" gives <LocalAppData>\Maker\App and
                // <CommonAppData>\Maker\App.
                var userConfigPathCustomAction = GetCustomActionDataArguments(session);

                var manufacturerName = userConfigPathCustomAction[0];
                var appFolderName = userConfigPathCustomAction[1];

                var configDirectory = Path.Combine(LocalAppDataDir, manufacturerName, appFolderName);
                var commonAppDataDir = Path.Combine(CommonAppDataDir, manufacturerName, appFolderName);
                session.Log("Config folder : " + configDirectory);

                // Nothing is removed unless the per-user config folder exists, not even the common
                // folder or the license.
                if (Directory.Exists(configDirectory))
                {
                    session.Log("Remove folder : " + configDirectory);
                    var userConfigPath = Path.Combine(configDirectory, "config.xml");

                    // The order matters. The license file lives in the common folder, so
                    // deauthentication must come before DeleteCommonAppDataDirectory. The temp,
                    // index and queue paths are read from config.xml, so those deletions must come
                    // before the local folder's content, config.xml included, is cleared.
                    DeauthenticateInstalledLicense(session, commonAppDataDir);
                    DeleteCommonAppDataDirectory(session, commonAppDataDir);
                    DeleteCdsTempDir(session, userConfigPath);
                    DeleteCdsIndex(session, userConfigPath);
                    DeleteCdsLocalAppDataDirectoryContent(session, configDirectory);
                }
            }
            catch (Exception ex)
            {
                // Each helper catches its own errors, so this catch only sees failures outside
                // them, such as a missing second argument. The action still returns Success.
                session.Log(ex.ToString());
                session.Log("Error occur while removing user files");
            }

            session.Log("End RemoveUserFiles");

            return ActionResult.Success;
        }

        /// <summary>
        /// Removes the startup entry.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>ERROR_SUCCESS</returns>
        [CustomAction]
        public static ActionResult RemoveStartupEntry(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin RemoveStartupEntry");

            var result = ActionResult.Success;
            RegistryKey currentUserRunKey = null;
            try
            {
                // The Run key is opened writable under HKEY_CURRENT_USER, so only the running
                // user's startup entries are affected.
                currentUserRunKey = Registry.CurrentUser.OpenSubKey(StartUpRegistryKey, true);
                if (currentUserRunKey == null)
                {
                    // NotExecuted means there was nothing to remove. The installer gets it as the
                    // action's result rather than Failure.
                    result = ActionResult.NotExecuted;
                }
                else
                {
                    // The value is read with "as string", so a missing value and a value of
                    // another registry type both count as absent and are left in place.
                    var cds5StartupEntry = currentUserRunKey.GetValue("Priritia Desktop Search 5") as string;
                    if (cds5StartupEntry == null)
                    {
                        result = ActionResult.NotExecuted;
                    }
                    else
                    {
                        currentUserRunKey.DeleteValue("Priritia Desktop Search 5");
                    }
                }
            }
            finally
            {
                // The finally disposes the key on every path. An exception from OpenSubKey or
                // DeleteValue is not caught here and leaves the method after disposal.
                if (currentUserRunKey != null)
                {
                    currentUserRunKey.Dispose();
                }
            }

            session.Log("End RemoveStartupEntry");

            return result;
        }

        /// <summary>
        /// Removes the internet explorer entry.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>ERROR_SUCCESS</returns>
        [CustomAction]
        public static ActionResult RemoveInternetExplorerEntry(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin RemoveInternetExplorerEntry");

            var result = ActionResult.Success;
            RegistryKey ieRegistryKey = null;
            try
            {
                // Follows the same steps as RemoveStartupEntry, applied to the current user's
                // browser-emulation feature key.
                ieRegistryKey = Registry.CurrentUser.OpenSubKey(InternetExplorerRegistryKey, true);
                if (ieRegistryKey == null)
                {
                    result = ActionResult.NotExecuted;
                }
                else
                {
                    // Only a string value is deleted. A missing value, or one stored under another
                    // registry type, yields NotExecuted and stays in place.
                    var cds5InternetExplorerCompatibilityEntry = ieRegistryKey.GetValue("Priritia Desktop Search 5") as string;
                    if (cds5InternetExplorerCompatibilityEntry == null)
                    {
                        result = ActionResult.NotExecuted;
                    }
                    else
                    {
                        ieRegistryKey.DeleteValue("Priritia Desktop Search 5");
                    }
                }
            }
            finally
            {
                // The key is disposed even when DeleteValue throws. The exception itself still
                // propagates to the installer.
                if (ieRegistryKey != null)
                {
                    ieRegistryKey.Dispose();
                }
            }

            session.Log("End RemoveInternetExplorerEntry");

            return result;
        }

        /// <summary>
        /// Sets the must reboot value.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>ERROR_SUCCESS</returns>
        [CustomAction]
        public static ActionResult SetMustRebootValue(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin SetMustRebootValue");

            // The folder comes from the LAppDataAppNameFolder installer property, not from
            // CustomActionData, so this action needs direct access to session properties.
            var appDataAppNameDir = session["LAppDataAppNameFolder"];
            var userConfigPath = Path.Combine(appDataAppNameDir, "config.xml");

            // An existing config.xml is patched so its other settings are kept. Otherwise a new
            // file holding only the Installer timestamp is written, replacing nothing.
            if (Directory.Exists(appDataAppNameDir) && File.Exists(userConfigPath))
            {   
                OverrideMustRebootValue(userConfigPath);
            }
            else
            {
                // When the folder exists but config.xml does not, no folder is created and the new
                // file is written into the existing one.
                if (!Directory.Exists(appDataAppNameDir))
                {
                    Directory.CreateDirectory(appDataAppNameDir);
                }

                WriteMustRebootValue(userConfigPath);
            }

            session.Log("End SetMustRebootValue");

            return ActionResult.Success;
        }

        /// <summary>
        /// Uninstalls CDS3.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>The result.</returns>
        [CustomAction]
        public static ActionResult UninstallCds3(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin UninstallCds3");

            var returnResult = ActionResult.Success;

            // Any stops at the first edition whose uninstall returns Failure, so editions after it
            // in Cds3Editions are not attempted. Editions that are not installed return Success,
            // and the loop moves on.
            if (Cds3Editions.Any(edition => UninstallCds3Edition(session, edition) == ActionResult.Failure))
            {
                returnResult = ActionResult.Failure;
            }

            session.Log("End UninstallCds3");

            return returnResult;
        }

        /// <summary>
        /// Install the Lotus Notes connectors.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>The result.</returns>
        [CustomAction]
        public static ActionResult InstallLotusNotesConnectors(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin InstallLotusNotesConnectors");

            // The install folder here is the first CustomActionData argument, while the uninstall
            // actions below read INSTALLLOCATION directly.
            var customActData = GetCustomActionDataArguments(session);
            var installDir = customActData[0];

            var connectorPath = Path.Combine(installDir, "LotusNotesConnectors.dll");
            // RegisterConnector returns non-Success only when the library cannot be initialised or
            // the entry point is not obtained. A failing DllRegisterServer is only logged as a
            // warning.
            var result = RegisterConnector(connectorPath, session);

            session.Log("End InstallLotusNotesConnectors");

            return result;
        }

        /// <summary>
        /// Uninstalls the Lotus Notes connectors.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>The result.</returns>
        [CustomAction]
        public static ActionResult UninstallLotusNotesConnectors(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin UninstallLotusNotesConnectors");

            var connectorPath = Path.Combine(session["INSTALLLOCATION"], "LotusNotesConnectors.dll");
            var result = UnregisterConnector(connectorPath, session);

            session.Log("End UninstallLotusNotesConnectors");

            return result;
        }

        /// <summary>
        /// Uninstalls the Firefox connectors.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>The result.</returns>
        [CustomAction]
        public static ActionResult UninstallFirefoxConnectors(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin UninstallFirefoxConnector");

            var connectorPath = Path.Combine(session["INSTALLLOCATION"], "FirefoxConnector", "bin", "FirefoxConnectors.dll");
            var result = UnregisterConnector(connectorPath, session);

            session.Log("End UninstallFirefoxConnector");

            return result;
        }

        /// <summary>
        /// Uninstalls the Outlook connector.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>The result.</returns>
        [CustomAction]
        public static ActionResult UninstallOutlookConnector(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            // DesktopSearchOutlookConnector is a 32 bits application. So if our customers are
            // running a 64 bits system, the unregistration needs to be done on the 32 bits
            // section of the registry. On a 32 bits system, this CA is not executed.
            if (!Environment.Is64BitOperatingSystem)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin UninstallOutlookConnector");

            // The connector executable is started with --unregserver so that it performs its own
            // unregistration.
            var connectorExePath = Path.Combine(session["INSTALLLOCATION"], OutlookConnectorExecutableName);

            var processStartInfo = new ProcessStartInfo
                                   {
                                       FileName = connectorExePath,
                                       Arguments = "--unregserver",
                                   };

            var result = ActionResult.Success;

            try
            {
                // The using disposes only the Process object. A child still running after the wait
                // is left running.
                using (var process = Process.Start(processStartInfo))
                {
                    // The wait lasts at most WaitForExitTimeout. A process still running after
                    // that, or one that exited with a nonzero code, counts as Failure.
                    WaitProcessExit(process, WaitForExitTimeout);
                    if (!process.HasExited || process.ExitCode != 0)
                    {
                        result = ActionResult.Failure;
                        session.Log("Failure while unregistering Outlook connector");
                    }
                    else
                    {
                        session.Log("Outlook connector unregistered");
                    }
                }
            }
            catch (Exception ex)
            {
                result = ActionResult.Failure;
                // Process.Start throws, for example when the executable is missing. That is logged
                // with the exception and also yields Failure.
                session.Log("Failure while unregistering Outlook connector", ex);
            }

            session.Log("End UninstallOutlookConnector");

            return result;
        }

        /// <summary>
        /// Uninstalls the Search Platform plug-ins.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>The result.</returns>
        [CustomAction]
        public static ActionResult UninstallSearchPlatformPlugins(Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin UninstallSearchPlatformPlugins");

            var connectorPath = Path.Combine(session["INSTALLLOCATION"], "SearchPlatformPlugIns.dll");
            // This action calls the CurrentUserUnregister export through
            // UnregisterCurrentUserConnector, not DllUnregisterServer.
            var result = UnregisterCurrentUserConnector(connectorPath, session);

            session.Log("End UninstallSearchPlatformPlugins");

            return result;
        }

        /// <summary>
        /// Registers a COM connector.
        /// </summary>
        /// <param name="connectorPath">The connector path.</param>
        /// <param name="session">The session.</param>
        /// <returns>ERROR_SUCCESS if the call succeeds, the error code otherwise.</returns>
        private static ActionResult RegisterConnector(string connectorPath, Session session)
        {
            // The using disposes the library object on every return path, including the two early
            // returns below.
            using (var connectorLibrary = new Library())
            {
                // Any result other than Success from Init is passed straight back to the custom
                // action, which returns it to the installer.
                var result = connectorLibrary.Init(connectorPath, session);
                if (result != ActionResult.Success)
                {
                    return result;
                }

                // The export is fetched as a stdcall delegate matching DllRegisterServerDelegate.
                // A null result means it was not obtained, and the method reports Failure.
                var dllRegisterServerDelegate = (CustomActions.DllRegisterServerDelegate)connectorLibrary.GetProcedure("DllRegisterServer", typeof(CustomActions.DllRegisterServerDelegate));

                if (dllRegisterServerDelegate == null)
                {
                    return ActionResult.Failure;
                }

                int dllRegisterServerRetValue = dllRegisterServerDelegate();
                // An HRESULT with the high bit set is negative as an int. 0x80004005 arrives as
                // -2147467259, is logged through X8 as 80004005, and the method still returns
                // Success.
                if (dllRegisterServerRetValue < 0)
                {
                    session.Log(string.Format("Warning: Function {0} (in {1}) failed with HRESULT=0x{2:X8}", "DllRegisterServer", connectorPath, dllRegisterServerRetValue));
                }
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Unregisters a COM connector.
        /// </summary>
        /// <param name="connectorPath">The connector path.</param>
        /// <param name="session">The session.</param>
        /// <returns>ERROR_SUCCESS if the call succeeds, the error code otherwise.</returns>
        private static ActionResult UnregisterConnector(string connectorPath, Session session)
        {
            // Mirrors RegisterConnector for the DllUnregisterServer export, with the same rules:
            // Init failures are passed on, a missing export gives Failure, and a negative HRESULT
            // is only logged.
            using (var connectorLibrary = new Library())
            {
                var result = connectorLibrary.Init(connectorPath, session);
                if (result != ActionResult.Success)
                {
                    return result;
                }

                var dllUnregisterServerDelegate = (CustomActions.DllUnregisterServerDelegate)connectorLibrary.GetProcedure("DllUnregisterServer", typeof(CustomActions.DllUnregisterServerDelegate));

                if (dllUnregisterServerDelegate == null)
                {
                    return ActionResult.Failure;
                }

                int dllUnregisterServerRetValue = dllUnregisterServerDelegate();
                if (dllUnregisterServerRetValue < 0)
                {
                    session.Log(string.Format("Warning: Function {0} (in {1}) failed with HRESULT=0x{2:X8}", "DllUnregisterServer", connectorPath, dllUnregisterServerRetValue));
                }
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Unregisters a COM connector.
        /// </summary>
        /// <param name="connectorPath">The connector path.</param>
        /// <param name="session">The session.</param>
        /// <returns>ERROR_SUCCESS if the call succeeds, the error code otherwise.</returns>
        private static ActionResult UnregisterCurrentUserConnector(string connectorPath, Session session)
        {
            // Same sequence as UnregisterConnector, but it calls the CurrentUserUnregister export,
            // declared with its own delegate type.
            using (var connectorLibrary = new Library())
            {
                var result = connectorLibrary.Init(connectorPath, session);
                if (result != ActionResult.Success)
                {
                    return result;
                }

                var currentUserUnregisterDelegate = (CustomActions.CurrentUserUnregisterDelegate)connectorLibrary.GetProcedure("CurrentUserUnregister", typeof(CustomActions.CurrentUserUnregisterDelegate));

                if (currentUserUnregisterDelegate == null)
                {
                    return ActionResult.Failure;
                }

                int currentUserUnregisterRetValue = currentUserUnregisterDelegate();
                if (currentUserUnregisterRetValue < 0)
                {
                    session.Log(string.Format("Warning: Function {0} (in {1}) failed with HRESULT=0x{2:X8}", "CurrentUserUnregister", connectorPath, currentUserUnregisterRetValue));
                }
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Deletes CDS temp dir.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="userConfigPath">User config path.</param>
        private static void DeleteCdsTempDir(Session session, string userConfigPath)
        {
            if (session == null)
            {
                return;
            }

            try
            {
                // The path comes from RootUserSettings/System/TempFolderPath in config.xml. It is
                // empty when the file or node is missing, and then nothing is deleted.
                var tempDirPath = GetTempDirPath(userConfigPath);
                
                if (string.IsNullOrEmpty(tempDirPath) == false && Directory.Exists(tempDirPath))
                {
                    // The folder is deleted recursively. Any failure, including a config.xml that
                    // is not valid XML, is caught and only logged.
                    Directory.Delete(tempDirPath, true);
                }
            }
            catch (Exception)
            {
                session.Log("Could not remove the remote temp folder.");
            }
        }

        /// <summary>
        /// Deletes CDS index.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="userConfigPath">User config path.</param>
        private static void DeleteCdsIndex(Session session, string userConfigPath)
        {
            if (session == null)
            {
                return;
            }

            try
            {
                // Both paths are read before either folder is deleted. Because one try covers
                // both, a failure deleting the index folder also skips the queue folder.
                var indexDirPath = GetUserIndexPath(userConfigPath);
                var queueDirPath = GetUserQueuePath(userConfigPath);

                if (string.IsNullOrEmpty(indexDirPath) == false && Directory.Exists(indexDirPath))
                {
                    Directory.Delete(indexDirPath, true);
                }

                if (string.IsNullOrEmpty(queueDirPath) == false && Directory.Exists(queueDirPath))
                {
                    Directory.Delete(queueDirPath, true);
                }
            }
            catch (Exception)
            {
                session.Log("Could not remove the remote index files");
            }
        }

        /// <summary>
        /// Deletes common Application Data directory.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="commonAppDataDir">Common Application Data directory.</param>
        private static void DeleteCommonAppDataDirectory(Session session, string commonAppDataDir)
        {
            if (session == null)
            {
                return;
            }

            try
            {
                // The whole folder is deleted recursively, license file included, which is why
                // RemoveUserFiles deauthenticates the license first.
                if (string.IsNullOrEmpty(commonAppDataDir) == false && Directory.Exists(commonAppDataDir))
                {
                    Directory.Delete(commonAppDataDir, true);
                }
            }
            catch (Exception)
            {
                session.Log("Could not remove the common application data directory");
            }
        }

        /// <summary>
        /// Deletes the local Application Data directory content.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="configDirectory">Local Application Data directory.</param>
        private static void DeleteCdsLocalAppDataDirectoryContent(Session session, string configDirectory)
        {
            if (session == null)
            {
                return;
            }

            try
            {
                // The folder itself is kept; only its files and then its subfolders are removed.
                // The first failure stops the remaining deletions and is only logged.
                var configInfo = new DirectoryInfo(configDirectory);

                // Delete child file.
                foreach (var file in configInfo.GetFiles())
                {
                    file.Delete();
                }

                // Delete child directory.
                foreach (var directory in configInfo.GetDirectories())
                {
                    directory.Delete(true);
                }
            }
            catch (Exception)
            {
                session.Log("Could not clear the whole local app data directory");
            }
        }

        /// <summary>
        /// Uninstall a CDS 3 edition.
        /// </summary>
        /// <param name="session">The current session.</param>
        /// <param name="edition">CDS 3 edition.</param>
        /// <returns>Operation result</returns>
        private static ActionResult UninstallCds3Edition(Session session, string edition)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            var result = ActionResult.Success;

            try
            {
                // The install location is read from the 32-bit registry view. An edition with no
                // key or no string RootFolder gives null and is skipped with Success.
                var installLocation = GetCds3InstallLocation(edition);
                
                // Uninstall only if the Cds3 installation folder exists.
                if (installLocation != null && Directory.Exists(installLocation))
                {
                    // Close the application
                    if (CloseCds3App(session, installLocation) != ActionResult.Failure)
                    {
                        // Get the Cds3 uninstallation exe path
                        var uninstallerPath = Path.Combine(installLocation, "uninst.exe");
                        if (File.Exists(uninstallerPath))
                        {
                            // The uninstaller gets 135000 ms and counts as Success only if it
                            // exits within that time with code 0. The argument string keeps its
                            // leading space. When uninst.exe is missing, result stays Success and
                            // nothing runs.
                            result = (ExecuteProcess(installLocation, uninstallerPath, " /silent", UacTimeout + WaitForUninstallTimeout) ? ActionResult.Success : ActionResult.Failure);
                        }

                        if (result == ActionResult.Failure)
                        {
                            // The text comes from the FailedCds3Uninstall installer property.
                            // Combining InstallMessage.User with the MB_ICONERROR bit shows it to
                            // the user with an error icon.
                            session.Message(InstallMessage.User | (InstallMessage)ErrorIconFlag, new Record { FormatString = session["FailedCds3Uninstall"] });
                        }
                    }
                    else
                    {
                        // A Failure from CloseCds3App aborts this edition without running its
                        // uninstaller. NotExecuted or SkipRemainingActions from it still let the
                        // uninstall go ahead.
                        result = ActionResult.Failure;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and becomes Failure, which makes UninstallCds3 stop
                // before the remaining editions.
                session.Log("An error occured during the uninstallation of cds3" + Environment.NewLine + ex);
                result = ActionResult.Failure;
            }

            return result;
        }

        /// <summary>
        /// Create the XML file and write the InstallationDate value.
        /// </summary>
        /// <param name="configFile">Config file path.</param>
        private static void WriteMustRebootValue(string configFile)
        {
            // Builds <RootUserSettings xmlns:xsi
            // xmlns:xsd><Installer><MustRebootInstallationDate>ticks</MustRebootInstallationDate></Installer></RootUserSettings>
            // after a UTF-8 declaration. Save replaces any existing file at the path.
            var newSettingsDocument = new XmlDocument();
            // The declaration is appended first so that it stays the document's first node, ahead
            // of the root element added later.
            newSettingsDocument.AppendChild(newSettingsDocument.CreateXmlDeclaration("1.0", "utf-8", null));
            var rootNode = CreateRootNode(newSettingsDocument);
            var installerNode = CreateInstallerNode(newSettingsDocument);
            var mustRebootInstallationDateNode = CreateMustRebootInstallationDateNode(newSettingsDocument);
            installerNode.AppendChild(mustRebootInstallationDateNode);
            rootNode.AppendChild(installerNode);
            newSettingsDocument.AppendChild(rootNode);
            newSettingsDocument.Save(configFile);
        }

        /// <summary>
        /// Override the InstallationDate value.
        /// </summary>
        /// <param name="configFile">The configuration file.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when one of the parameter is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Thrown when the filename is empty.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// No file is found with the provided file name.
        /// </exception>
        /// <exception cref="XmlException">
        /// The config file contains invalid XML data.
        /// </exception>
        private static void OverrideMustRebootValue(string configFile)
        {
            var currentSettingsDocument = new XmlDocument();
            // A null XmlResolver keeps Load from fetching external resources, such as a DTD
            // referenced by the file.
            currentSettingsDocument.XmlResolver = null;

            currentSettingsDocument.Load(configFile);

            // The XPath is relative to the document node, so it only matches a root element named
            // RootUserSettings. Without one, the document is saved back with no nodes added.
            var rootNode = currentSettingsDocument.SelectSingleNode("RootUserSettings");

            if (rootNode != null)
            {
                var installerNode = rootNode.SelectSingleNode("Installer");
                // Missing Installer and MustRebootInstallationDate nodes are created with the
                // helpers, so an older config.xml gains them.
                if (installerNode == null)
                {
                    installerNode = CreateInstallerNode(currentSettingsDocument);
                    rootNode.AppendChild(installerNode);
                }

                var mustRebootInstallationDateNode = installerNode.SelectSingleNode("MustRebootInstallationDate");
                if (mustRebootInstallationDateNode == null)
                {
                    mustRebootInstallationDateNode = CreateMustRebootInstallationDateNode(currentSettingsDocument);
                    installerNode.AppendChild(mustRebootInstallationDateNode);
                }
                else
                {
                    // An existing node gets the current UTC ticks, counted in 100-nanosecond units
                    // (10,000,000 per second). They are formatted with the invariant culture so
                    // the digits do not depend on the machine's locale.
                    mustRebootInstallationDateNode.InnerText = DateTime.UtcNow.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            // The document is saved even when nothing changed, so Load and Save errors both reach
            // SetMustRebootValue.
            currentSettingsDocument.Save(configFile);
        }

        /// <summary>
        /// Creates the root node of the XML file.
        /// </summary>
        /// <param name="document">The XML document.</param>
        /// <returns>The XML element.</returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the document is null.
        /// </exception>
        private static XmlElement CreateRootNode(XmlDocument document)
        {
            var rootNode = document.CreateElement("RootUserSettings");
            // These attributes only declare the xsi and xsd prefixes on the root. Nothing written
            // by WriteMustRebootValue uses them.
            rootNode.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            rootNode.SetAttribute("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
            return rootNode;
        }

        /// <summary>
        /// Creates the Installer node of the XML file.
        /// </summary>
        /// <param name="document">The XML document.</param>
        /// <returns>The XML element.</returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the document is null.
        /// </exception>
        private static XmlElement CreateInstallerNode(XmlDocument document)
        {
            var installerNode = document.CreateElement("Installer");
            return installerNode;
        }

        /// <summary>
        /// Creates the MustRebootInstallationdate node of the XML file.
        /// </summary>
        /// <param name="document">The XML document.</param>
        /// <returns>The XML element.</returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the document is null.
        /// </exception>
        private static XmlElement CreateMustRebootInstallationDateNode(XmlDocument document)
        {
            var mustRebootInstallationDateNode = document.CreateElement("MustRebootInstallationDate");
            // The timestamp is taken when the node is created, so new and patched files both hold
            // the current UTC time in ticks.
            mustRebootInstallationDateNode.InnerText = DateTime.UtcNow.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return mustRebootInstallationDateNode;
        }

        /// <summary>
        /// Gets the custom action data arguments.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>The array of string matching the keys.</returns>
        private static string[] GetCustomActionDataArguments(Session session)
        {
            if (session == null)
            {
                return null;
            }

            // Only the key at index 0 of the parsed data is used, and its value is ignored. The
            // key text is split on commas, so "C:\Cfg\,App" gives ["C:\Cfg\", "App"] and no
            // argument may contain a comma. With no keys, indexing [0] throws
            // IndexOutOfRangeException.
            var arrayKeys = new string[session.CustomActionData.Keys.Count];
            session.CustomActionData.Keys.CopyTo(arrayKeys, 0);

            return arrayKeys[0].Split(',');
        }

        /// <summary>
        /// Executes a process.
        /// </summary>
        /// <param name="workingDirectory">The working directory.</param>
        /// <param name="processName">Name of the process.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="timeOutLimit">The time out limit.</param>
        /// <returns>Flag that indicates if the process exited successfully.</returns>
        private static bool ExecuteProcess(string workingDirectory, string processName, string arguments, int timeOutLimit)
        {
            var isRunningSuccessfully = false;

            // UseShellExecute set to true requires RedirectStandardOutput to be false. The process
            // is started through the shell in the given working directory, with its window hidden.
            var processStartInfo = new ProcessStartInfo(processName)
            {
                Arguments = arguments,
                RedirectStandardOutput = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = true,
                WorkingDirectory = workingDirectory
            };

            Process process = Process.Start(processStartInfo);

            // The wait lasts at most timeOutLimit. A process still running afterwards is neither
            // killed nor waited on further, and counts as not successful.
            WaitProcessExit(process, timeOutLimit);

            if (process != null)
            {
                // ExitCode is only read after HasExited is true, because reading it from a running
                // process throws InvalidOperationException.
                isRunningSuccessfully = process.HasExited && process.ExitCode == 0;
                process.Dispose();
            }

            return isRunningSuccessfully;
        }

        /// <summary>
        /// Wait and kill the process if its timeout expires.
        /// </summary>
        /// <param name="process">The process.</param>
        /// <param name="session">The session.</param>
        /// <returns>
        /// SkipRemainingActions if the process has already exited;
        /// Success if the process could exit gracefully or was killed;
        /// Failure if the process could not exit gracefully and could
        /// not be killed.
        /// </returns>
        private static ActionResult WaitAndKillProcess(Process process, Session session)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            // An already exited process yields SkipRemainingActions. CloseCds3App only acts on
            // Failure, and CloseRunningApp ignores the result, so this value never stops anything.
            if (process.HasExited)
            {
                session.Log(string.Format("Process {0} has already exited gracefully.", process.ProcessName));
                return ActionResult.SkipRemainingActions;
            }

            // Read while the process runs: Mono can't name a process that has exited.
            var processName = process.ProcessName;
            // The first wait gives the process WaitForExitTimeout to react to the close or
            // shutdown request the caller just sent.
            WaitProcessExit(process, WaitForExitTimeout);

            if (!process.HasExited)
            {
                session.Log("Process not closed, will kill it : " + process);
                // After Kill the method waits again, and reports Failure only if the process is
                // still alive after that second wait.
                process.Kill();
                WaitProcessExit(process, WaitForExitTimeout);
                return (process.HasExited) ? ActionResult.Success : ActionResult.Failure;
            }

            session.Log(string.Format("Process {0} has exited gracefully.", processName));
            return ActionResult.Success;
        }

        /// <summary>
        /// Wait for process to exit within given timeout.
        /// </summary>
        /// <param name="process">Process to wait for.</param>
        /// <param name="timeout">Timeout in milisecond.</param>
        private static void WaitProcessExit(Process process, int timeout)
        {
            // runningTime counts sleeps, not elapsed time, and the check runs before each sleep. A
            // timeout of 1500 allows two sleeps (2000 ms), a timeout of 0 returns at once, and the
            // return may lag the actual exit by up to WaitTime.
            var runningTime = 0;

            // Wait for the process to exit.
            while (!process.HasExited && runningTime < timeout)
            {
                runningTime += WaitTime;
                Thread.Sleep(WaitTime);
            }
        }

        /// <summary>
        /// Returns the CDS 3 install location.
        /// </summary>
        /// <param name="edition">CDS 3 edition.</param>
        /// <returns>Returns the CDS 3 install location.</returns>
        private static string GetCds3InstallLocation(string edition)
        {
            // The key is SOFTWARE\DesktopSearch\<edition> in the 32-bit view, opened read-only.
            // RootFolder must be a string value, otherwise null is returned.
            RegistryKey cds3RootKey = LocalMachine32.OpenSubKey(Path.Combine(SoftwareRegistryPath, DesktopSearchKeyName, edition));
            if (cds3RootKey != null)
            {
                string installLocation = cds3RootKey.GetValue("RootFolder") as string;

                cds3RootKey.Close();

                return installLocation;
            }

            return null;
        }

        /// <summary>
        /// Gets the running instance of a process.
        /// </summary>
        /// <param name="installLocation">Install location of the process.</param>
        /// <param name="processGroup">The process group.</param>
        /// <returns>
        /// The process.
        /// </returns>
        private static IEnumerable<Process> GetProcessList(string installLocation, ProcessGroup processGroup)
        {
            // Candidate full paths are taken from the files on disk first. Only then are running
            // processes whose executable path ends with one of them collected.
            var fileNamesToFind = GetFileNames(installLocation, processGroup);
            return GetExecutingProcessList(fileNamesToFind);
        }

        /// <summary>
        /// Gets the file names corresponding to the process group.
        /// </summary>
        /// <param name="installLocation">The install location.</param>
        /// <param name="processGroup">The process group.</param>
        /// <returns>List of file names.</returns>
        private static IList<string> GetFileNames(string installLocation, ProcessGroup processGroup)
        {
            var fileNamesToFind = new List<string>();

            // Only .exe files directly inside the folder are considered, so a name absent from
            // disk never matches even if such a process runs. Directory.GetFiles throws for a
            // missing folder, and both callers catch that.
            var fileNames = (from fileFullName in Directory.GetFiles(installLocation, "*.exe", SearchOption.TopDirectoryOnly)
                where !string.IsNullOrEmpty(fileFullName)
                              select Path.GetFileName(fileFullName)).ToList();

            foreach (var fileName in fileNames)
            {
                switch (processGroup)
                {
                    case ProcessGroup.DesktopSearch4AndUp:
                        // Names are compared with CurrentCultureIgnoreCase. A match becomes a
                        // lowercased full path: "C:\App" and "DesktopSearch.exe" give
                        // "c:\app\desktopsearch.exe".
                        if (string.Equals(fileName, AppExecutableName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            fileNamesToFind.Add(FormatCompleteProcessPath(installLocation, fileName));
                        }

                        break;
                    case ProcessGroup.OutlookConnector:
                        if (string.Equals(fileName, OutlookConnectorExecutableName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            fileNamesToFind.Add(FormatCompleteProcessPath(installLocation, fileName));
                        }

                        break;
                    // This group can add two paths for one folder, one for the application
                    // executable and one for the service executable.
                    case ProcessGroup.DesktopSearch3:
                        if (string.Equals(fileName, Cds3ExecutableName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            fileNamesToFind.Add(FormatCompleteProcessPath(installLocation, fileName));
                        }

                        if (string.Equals(fileName, Cds3ServiceName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            fileNamesToFind.Add(FormatCompleteProcessPath(installLocation, fileName));
                        }

                        break;
                }
            }

            return fileNamesToFind;
        }

        /// <summary>
        /// Closes the CDS 3 app.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="installLocation">The install location.</param>
        /// <returns>ERROR_SUCCESS if the command succeeds, the error code otherwise.</returns>
        private static ActionResult CloseCds3App(Session session, string installLocation)
        {
            if (session == null)
            {
                return ActionResult.NotExecuted;
            }

            session.Log("Begin CloseCds3App");
            var result = ActionResult.Success;
            ActionResult outlookProcessResult = ActionResult.Success;

            try
            {
                // Trimming the trailing backslash keeps FormatCompleteProcessPath from doubling
                // the separator. The change only affects this local copy of the parameter.
                installLocation = installLocation.TrimEnd('\\');
                IEnumerable<Process> cds3Processes = GetProcessList(installLocation, ProcessGroup.DesktopSearch3);
                IEnumerable<Process> outlookProcesses = GetProcessList(installLocation, ProcessGroup.OutlookConnector);
                // Each running process gets /close through a new instance of its own executable,
                // then a wait and kill if needed. The first Failure returns at once, skipping the
                // remaining processes and the whole connector loop.
                foreach (var desktopSearch3Process in cds3Processes)
                {
                    if (!desktopSearch3Process.HasExited)
                    {
                        var fullFileName = desktopSearch3Process.MainModule.FileName;
                        var startInfo = new ProcessStartInfo(fullFileName) { Arguments = "/close" };
                        Process.Start(startInfo);

                        result = WaitAndKillProcess(desktopSearch3Process, session);
                        if (result == ActionResult.Failure)
                        {
                            return result;
                        }
                    }
                    else
                    {
                        session.Log(desktopSearch3Process + " has already existed");
                        // result keeps only the last process's outcome, so after this loop it may
                        // be Success, NotExecuted or SkipRemainingActions.
                        result = ActionResult.NotExecuted;
                    }
                }

                foreach (var outlookProcess in outlookProcesses)
                {
                    if (!outlookProcess.HasExited)
                    {
                        // The connector first gets WaitBeforeClosingConnectorTimeout. The shutdown
                        // request is then sent whether or not it exited during that wait, and
                        // WaitAndKillProcess returns SkipRemainingActions if it did.
                        WaitProcessExit(outlookProcess, WaitBeforeClosingConnectorTimeout);
                        PluginsMethods.ShutdownOutlookConnector(installLocation);
                        session.Log("Asked Outlook connector to shutdown gracefully: " + installLocation);

                        outlookProcessResult = WaitAndKillProcess(outlookProcess, session);
                        if (outlookProcessResult == ActionResult.Failure)
                        {
                            return outlookProcessResult;
                        }
                    }
                    else
                    {
                        session.Log(outlookProcess + " has already existed");
                        outlookProcessResult = ActionResult.NotExecuted;
                    }
                }
            }
            catch (Exception ex)
            {
                session.Log("Error occur while closing cds3 applications");
                session.Log(ex.ToString());
                // Any exception ends the closing step with Failure, which makes
                // UninstallCds3Edition skip the uninstaller for this edition.
                return ActionResult.Failure;
            }

            session.Log("End CloseCds3App");

            // When no Failure occurred, the main loop's last result is returned. With no matching
            // processes that is Success; it is NotExecuted if the last one had already exited,
            // which the caller still accepts.
            return (result == ActionResult.Failure || outlookProcessResult == ActionResult.Failure) ? ActionResult.Failure : result;
        }

        /// <summary>
        /// Formats the complete process path.
        /// </summary>
        /// <param name="installLocation">The install location.</param>
        /// <param name="name">The process name.</param>
        /// <returns>The formatted path.</returns>
        private static string FormatCompleteProcessPath(string installLocation, string name)
        {
            // Joins with a single backslash and lowercases the result using the current culture,
            // for example "C:\App" and "Tool.exe" give "c:\app\tool.exe".
            return string.Format("{0}\\{1}", installLocation, name).ToLower();
        }

        /// <summary>
        /// Gets the executing process list.
        /// </summary>
        /// <param name="names">The names.</param>
        /// <returns>The process list.</returns>
        private static IEnumerable<Process> GetExecutingProcessList(IList<string> names)
        {
            // WMI's Win32_Process supplies each process's ExecutablePath alongside its id. The
            // query selects only the columns used below.
            using (var search = new ManagementObjectSearcher(@"SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
            using (var results = search.Get())
            {
                // The join is on process id. ProcessId comes back as a boxed uint32, so it must be
                // unboxed as uint before the int conversion. A process present in only one of the
                // two snapshots is dropped.
                var query = from p in Process.GetProcesses()
                    join mo in results.Cast<ManagementObject>()
                        on p.Id equals (int)(uint)mo["ProcessId"]
                            select new
                            {
                                Process = p,
                                Path = (string)mo["ExecutablePath"],
                            };

                // Entries without an ExecutablePath are dropped. Each remaining path is normalised
                // with GetFullPath and matched by case-insensitive suffix. ToList runs the query
                // before the using blocks dispose the searcher and its results, which a deferred
                // query would otherwise read after disposal.
                return (from item in query.Where(item => item.Path != null)
                    from name in names
                    where (Path.GetFullPath(item.Path)).EndsWith(Path.GetFullPath(name), StringComparison.OrdinalIgnoreCase)
                      select item.Process).ToList();
            }
        }

        /// <summary>
        /// Deauthenticates the installed license.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="configDirectory">The configuration directory.</param>
        private static void DeauthenticateInstalledLicense(Session session, string configDirectory)
        {
            // There is no null check on session here. The method relies on RemoveUserFiles having
            // checked it.
            session.Log("Begin DeauthenticateInstalledLicense");
            try
            {
                var licenseFilePath = Path.Combine(configDirectory, LicenseFileName);
                var validationParameters = AuthenticatedLicenseParameter;

                // The provider from the licensing library is bound to the license file in the
                // given folder. GetLicense is called twice: once to deauthenticate, then again so
                // the log reflects the state after the call.
                var license = new AuthenticatedLicenseProvider(validationParameters, licenseFilePath);
                license.DeauthenticateLicense(license.GetLicense());

                session.Log(!license.IsAuthenticated(license.GetLicense()) ? "License was successfully deactivated" : "License was not successfully deactivated");
            }
            catch (Exception ex)
            {
                // Failures are only logged, so RemoveUserFiles still goes on to delete the common
                // folder holding the license file.
                session.Log("Deauthentication failed due to the following exception" + Environment.NewLine + ex);
            }

            session.Log("End DeauthenticateInstalledLicense");
        }

        /// <summary>
        /// Gets the property TempFolder. Called only in the remove.
        /// </summary>
        /// <param name="userConfigPath">Config file path</param>
        /// <returns>Temp folder</returns>
        private static string GetTempDirPath(string userConfigPath)
        {
            var tempDirPath = string.Empty;

            // An empty string, not null, is returned when config.xml is absent, so callers only
            // need IsNullOrEmpty.
            if (File.Exists(userConfigPath))
            {
                tempDirPath = GetParamFromConfig(userConfigPath, "RootUserSettings/System/TempFolderPath");
            }

            return tempDirPath;
        }

        /// <summary>
        /// Gets the property IndexFolder. Called only in the remove.
        /// </summary>
        /// <param name="userConfigPath">Config file path</param>
        /// <returns>Index folder</returns>
        private static string GetUserIndexPath(string userConfigPath)
        {
            var indexDirPath = string.Empty;

            if (File.Exists(userConfigPath))
            {
                // Reads RootUserSettings/Engine/SearchPlatform/IndexFolder, giving an empty string
                // when the file, the node or its text is missing.
                indexDirPath = GetParamFromConfig(userConfigPath, "RootUserSettings/Engine/SearchPlatform/IndexFolder");
            }

            return indexDirPath;
        }

        /// <summary>
        /// Gets the property QueueFolder. Called only in the remove.
        /// </summary>
        /// <param name="userConfigPath">Config file path</param>
        /// <returns>Queue folder</returns>
        private static string GetUserQueuePath(string userConfigPath)
        {
            var queueDirPath = string.Empty;

            if (File.Exists(userConfigPath))
            {
                // Reads RootUserSettings/Engine/SearchPlatform/QueueFolder under the same
                // empty-string rules as the index path.
                queueDirPath = GetParamFromConfig(userConfigPath, "RootUserSettings/Engine/SearchPlatform/QueueFolder");
            }

            return queueDirPath;
        }

        /// <summary>
        /// Get params from config filename.
        /// </summary>
        /// <param name="userConfigPath">Config file path</param>
        /// <param name="xmlPath">Xml path</param>
        /// <returns>Content of param</returns>
        private static string GetParamFromConfig(string userConfigPath, string xmlPath)
        {
            var returnVal = string.Empty;

            var userConfig = new XmlDocument();
            userConfig.XmlResolver = null;
            // Load throws for a missing file or malformed XML. Nothing here catches that; the
            // deleting helpers that call in catch and log it.
            userConfig.Load(userConfigPath);

            // Only the first node matching the path counts. A node with empty text yields the same
            // empty string as a missing node.
            var queryNode = userConfig.SelectSingleNode(xmlPath);
            if (queryNode != null)
            {
                if (string.IsNullOrEmpty(queryNode.InnerText) == false)
                {
                    returnVal = queryNode.InnerText;
                }
            }

            return returnVal;
        }
    }
}
