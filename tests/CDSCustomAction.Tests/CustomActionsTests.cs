/*
 * Tests that call each custom action in CDS.CustomAction the way the installer does, through a
 * Session built from "key=value" strings, and then check the returned ActionResult and the log and
 * message text the session wrote. xUnit makes a new instance for each test, so each test gets its
 * own temporary folder. The constructor creates that folder, and Dispose deletes it after killing
 * any process started through Start that is still running. Helper programs are compiled from
 * fakeapp.c with gcc, made executable with chmod or run through mono, and connector.so is copied
 * in under the names of connector DLLs. The tests then read the trace.log files these helpers
 * leave beside them. Registry tests write to HKCU and to the 32-bit view of HKLM, and they remove
 * what they add.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using CDS.CustomAction;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Xunit;

namespace CDSCustomAction.Tests
{
    /// <summary>
    /// Each custom action called as the installer calls it, on input made here.
    /// </summary>
    public class CustomActionsTests : IDisposable
    {
        /// <summary>
        /// On 64-bit Windows the 32-bit view maps to the WOW6432Node branch. Keys created or
        /// checked here are therefore not visible through the default 64-bit view.
        /// </summary>
        private static readonly RegistryKey LocalMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each test instance gets a fresh
        /// folder name.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cdsca" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Processes are recorded here so that Dispose can stop the ones a test left running.
        /// </summary>
        private readonly List<Process> started = new List<Process>();

        public CustomActionsTests()
        {
            Directory.CreateDirectory(this.dir);
        }

        public void Dispose()
        {
            // Processes must be killed before the folder is deleted, because their executables
            // live inside it. HasExited is checked first, since Kill on a process that has already
            // ended throws.
            this.started.Where(p => !p.HasExited).ToList().ForEach(p => p.Kill());
            Directory.Delete(this.dir, true);
        }

        [Fact]
        public void CreateAndDeleteCds3RepairCommand()
        {
            // Run returns the result in Item1 and the captured session output in Item2.
            Assert.Equal(ActionResult.Success, Run(CustomActions.CreateCds3RepairCommand, "CustomActionData=CDS5").Item1);
            using (var key = LocalMachine32.OpenSubKey(@"SOFTWARE\DesktopSearch2\PriritiaCDS5"))
            {
                // Path.Combine joins with the platform separator, so on Windows this expects
                // SOFTWARE\Priritia\CDS5.
                Assert.Equal(Path.Combine("SOFTWARE", "Priritia", "CDS5"), key.GetValue("GlobalConfigRegKey"));
            }

            // DesktopSearch2 stays while another product has a key under it.
            LocalMachine32.CreateSubKey(@"SOFTWARE\DesktopSearch2\Other").Close();
            Assert.Equal(ActionResult.Success, Run(CustomActions.DeleteCds3RepairCommand).Item1);
            Assert.Null(LocalMachine32.OpenSubKey(@"SOFTWARE\DesktopSearch2\PriritiaCDS5"));
            Assert.NotNull(LocalMachine32.OpenSubKey(@"SOFTWARE\DesktopSearch2"));

            // Once the other product's key is gone, a second create and delete must remove
            // DesktopSearch2 itself. Only the key's absence is checked, not these two results.
            LocalMachine32.DeleteSubKeyTree(@"SOFTWARE\DesktopSearch2\Other");
            Run(CustomActions.CreateCds3RepairCommand, "CustomActionData=CDS5");
            Run(CustomActions.DeleteCds3RepairCommand);
            Assert.Null(LocalMachine32.OpenSubKey(@"SOFTWARE\DesktopSearch2"));
        }

        [Fact]
        public void CreateInstallationTimestamp()
        {
            // The prefix is a path ending in "CDS5" rather than a folder, so the expected file is
            // dir/CDS5Installed.dat.
            var prefix = Path.Combine(this.dir, "CDS5");
            Assert.Equal(ActionResult.Success, Run(CustomActions.CreateInstallationTimestamp, "CustomActionData=" + prefix).Item1);
            Assert.True(File.Exists(prefix + "Installed.dat"));
        }

        [Fact]
        public void UpdateConfigFileLeavesTheFileAloneOutsideWindowsXp()
        {
            var config = Path.Combine(this.dir, "Priritia.DesktopSearch.exe.Config");
            // The config still contains the %env{LOCALAPPDATA} token, and the test expects the
            // text unchanged after the action runs.
            File.WriteAllText(config, "<path>%env{LOCALAPPDATA}\\Priritia</path>");
            Assert.Equal(ActionResult.Success, Run(CustomActions.UpdateConfigFile, "CustomActionData=" + this.dir).Item1);
            Assert.Equal("<path>%env{LOCALAPPDATA}\\Priritia</path>", File.ReadAllText(config));
        }

        [Fact]
        public void CloseRunningAppStopsTheAppAndTheOutlookConnector()
        {
            var installLocation = Path.Combine(this.dir, "Priritia", "Desktop Search 5");
            var app = this.Start(this.Program(Path.Combine(installLocation, "Priritia.DesktopSearch.exe")));
            var connector = this.Start(this.Program(Path.Combine(installLocation, "DesktopSearchOutlookConnector.exe")));
            // The library is placed in the install location under this name. The trace.log check
            // at the end of the test expects ShutdownOutlookConnector to have been recorded there.
            File.Copy("connector.so", Path.Combine(installLocation, "SearchPlatformPlugIns.dll"));

            // The installer's runner is not the parent of the processes it closes, as on a real installation.
            var runner = Process.Start(new ProcessStartInfo("mono", "CustomActionRunner.exe CloseRunningApp \"INSTALLLOCATION=" + installLocation + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            var output = runner.StandardOutput.ReadToEnd();
            runner.WaitForExit();

            Assert.EndsWith("result: Success", output.Trim());
            // Each process gets up to 5 seconds to exit, and the runner output serves as the
            // failure message.
            Assert.True(app.WaitForExit(5000) && connector.WaitForExit(5000), output);
            Assert.Contains("Process Priritia.DesktopSearch has exited gracefully", output);
            Assert.Contains("Asked Outlook connector to shutdown gracefully", output);
            Assert.Contains("Process DesktopSearchOutlookConnector has exited gracefully", output);
            Assert.Contains("ShutdownOutlookConnector", File.ReadAllText(Path.Combine(installLocation, "trace.log")));
        }

        [Fact]
        public void RemoveUserFilesDeletesTheFoldersEvenWhenTheLicenceServerRefuses()
        {
            // The unique folder name is used as the manufacturer, so the folders made under
            // LocalAppData and CommonAppData cannot clash with real ones. They sit outside dir, so
            // the last two lines of the test delete them.
            var manufacturer = Path.GetFileName(this.dir);
            var local = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), manufacturer, "Desktop Search");
            var common = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), manufacturer, "Desktop Search");
            // Only the first three folders are named in config.xml, as temp, index and queue.
            // "local/sub" is not, and the test asserts that it survives.
            var folders = new[] { "temp", "index", "queue", "local/sub" }.Select(name => Path.Combine(this.dir, name)).ToArray();
            foreach (var folder in folders.Concat(new[] { local, common }))
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "file.txt"), "data");
            }

            File.WriteAllText(Path.Combine(local, "config.xml"), string.Format(
                "<RootUserSettings><System><TempFolderPath>{0}</TempFolderPath></System><Engine><SearchPlatform><IndexFolder>{1}</IndexFolder><QueueFolder>{2}</QueueFolder></SearchPlatform></Engine></RootUserSettings>",
                folders[0],
                folders[1],
                folders[2]));
            // A subfolder in the local folder is deleted along with config.xml and file.txt,
            // because afterwards the local folder must exist and be empty.
            Directory.CreateDirectory(Path.Combine(local, "sub"));

            // The manufacturer and the product folder name are passed comma-separated.
            var result = Run(CustomActions.RemoveUserFiles, "CustomActionData=" + manufacturer + ",Desktop Search");

            Assert.Equal(ActionResult.Success, result.Item1);
            // The output reports a failed deauthentication, yet the action still succeeds and the
            // folder checks that follow must hold.
            Assert.Contains("Deauthentication failed", result.Item2);
            Assert.False(Directory.Exists(common) || folders.Take(3).Any(Directory.Exists));
            Assert.Empty(Directory.GetFileSystemEntries(local));
            Assert.True(Directory.Exists(folders[3]));
            Directory.Delete(Path.GetDirectoryName(local), true);
            Directory.Delete(Path.GetDirectoryName(common), true);
        }

        [Theory]
        [InlineData(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true)]
        [InlineData(@"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", false)]
        public void RemoveStartupAndInternetExplorerEntries(string keyName, bool startup)
        {
            // The cast gives the conditional operator a delegate type, since two method groups
            // alone have none.
            Func<Session, ActionResult> action = startup ? (Func<Session, ActionResult>)CustomActions.RemoveStartupEntry : CustomActions.RemoveInternetExplorerEntry;
            using (var key = Registry.CurrentUser.CreateSubKey(keyName))
            {
                key.SetValue("Priritia Desktop Search 5", "value");
                key.SetValue("Other", "value");
            }

            Assert.Equal(ActionResult.Success, Run(action).Item1);
            // A second run finds the value already gone and returns NotExecuted.
            Assert.Equal(ActionResult.NotExecuted, Run(action).Item1);
            using (var key = Registry.CurrentUser.OpenSubKey(keyName, true))
            {
                Assert.Equal(new[] { "Other" }, key.GetValueNames());
                // Only the "Other" value is removed here; the key itself stays.
                key.DeleteValue("Other");
            }
        }

        [Fact]
        public void SetMustRebootValueCreatesThenUpdatesTheDate()
        {
            var folder = Path.Combine(this.dir, "app");
            var config = Path.Combine(folder, "config.xml");
            // The folder does not exist yet; the following read expects the action to have created
            // config.xml inside it.
            Assert.Equal(ActionResult.Success, Run(CustomActions.SetMustRebootValue, "LAppDataAppNameFolder=" + folder).Item1);
            var first = long.Parse(ReadNode(config, "RootUserSettings/Installer/MustRebootInstallationDate"));

            // The pause lets time pass, so the second stamp can be strictly larger, as the next
            // assertion requires.
            Thread.Sleep(20);
            Run(CustomActions.SetMustRebootValue, "LAppDataAppNameFolder=" + folder);
            Assert.True(long.Parse(ReadNode(config, "RootUserSettings/Installer/MustRebootInstallationDate")) > first);

            // A config without the Installer node gets it, and keeps its other settings.
            File.WriteAllText(config, "<RootUserSettings><System><TempFolderPath>t</TempFolderPath></System></RootUserSettings>");
            Run(CustomActions.SetMustRebootValue, "LAppDataAppNameFolder=" + folder);
            Assert.NotEmpty(ReadNode(config, "RootUserSettings/Installer/MustRebootInstallationDate"));
            Assert.Equal("t", ReadNode(config, "RootUserSettings/System/TempFolderPath"));
        }

        [Fact]
        public void UninstallCds3ClosesAndRunsTheUninstallerOfEachEditionAndReportsAFailure()
        {
            var editions = new[] { "Priritia", "PriritiaPro" };
            var roots = new[] { "CDS3 Home", "CDS3 Pro" }.Select(name => Path.Combine(this.dir, "Priritia", name)).ToArray();
            for (var i = 0; i < editions.Length; i++)
            {
                var root = roots[i];
                Directory.CreateDirectory(root);
                // Each fake uninstaller is a shell script that writes its arguments to
                // "uninstalled" beside it and exits with its index: 0 for Home, 1 for Pro. The
                // nonzero exit of the second is what leads to the expected Failure.
                File.WriteAllText(Path.Combine(root, "uninst.exe"), "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/uninstalled\"\nexit " + i + "\n");
                // The wait ensures the script is executable before the action runs it.
                Process.Start("chmod", "+x \"" + Path.Combine(root, "uninst.exe") + "\"").WaitForExit();
                using (var key = LocalMachine32.CreateSubKey(@"SOFTWARE\DesktopSearch\" + editions[i]))
                {
                    key.SetValue("RootFolder", root);
                }
            }

            // A running DesktopSearch.exe in the Pro folder must be closed by the action before
            // uninstalling.
            var app = this.Start(this.Program(Path.Combine(roots[1], "DesktopSearch.exe")));
            try
            {
                // FailedCds3Uninstall supplies the text of the failure message, which the last
                // assertion finds in the output.
                var result = Run(CustomActions.UninstallCds3, "FailedCds3Uninstall=CDS 3 could not be uninstalled");

                Assert.Equal(ActionResult.Failure, result.Item1);
                Assert.True(app.HasExited);
                Assert.Contains("Process DesktopSearch has exited gracefully", result.Item2);
                Assert.All(roots, root => Assert.Equal("/silent", File.ReadAllText(Path.Combine(root, "uninstalled")).Trim()));
                // The Message method in the stub session prints the high byte of the message type
                // by name and the low 24 bits as flags.
                Assert.Contains("message (User, flags 0x10): CDS 3 could not be uninstalled", result.Item2);
            }
            finally
            {
                // The whole DesktopSearch key is removed even when an assertion fails.
                LocalMachine32.DeleteSubKeyTree(@"SOFTWARE\DesktopSearch");
            }
        }

        [Theory]
        [InlineData("InstallLotusNotesConnectors", "LotusNotesConnectors.dll", "DllRegisterServer")]
        [InlineData("UninstallLotusNotesConnectors", "LotusNotesConnectors.dll", "DllUnregisterServer")]
        [InlineData("UninstallFirefoxConnectors", "FirefoxConnector/bin/FirefoxConnectors.dll", "DllUnregisterServer")]
        [InlineData("UninstallSearchPlatformPlugins", "SearchPlatformPlugIns.dll", "CurrentUserUnregister")]
        public void ConnectorActionsCallTheLibraryExport(string actionName, string library, string export)
        {
            // The public static action is bound by name. A name that does not exist gives a null
            // method, and CreateDelegate then throws.
            var action = (Func<Session, ActionResult>)Delegate.CreateDelegate(typeof(Func<Session, ActionResult>), typeof(CustomActions).GetMethod(actionName));
            // Both properties point at dir, so every action in the theory finds its folder
            // whichever property it reads.
            var properties = new[] { "INSTALLLOCATION=" + this.dir, "CustomActionData=" + this.dir };
            // Before the library is copied in, the action must fail.
            Assert.Equal(ActionResult.Failure, Run(action, properties).Item1);

            var path = Path.Combine(this.dir, library);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy("connector.so", path);
            Assert.Equal(ActionResult.Success, Run(action, properties).Item1);
            // The fake library writes "export: path" to a trace.log in its own folder, for example
            // "DllRegisterServer: dir/LotusNotesConnectors.dll".
            Assert.Equal(export + ": " + path, File.ReadAllText(Path.Combine(Path.GetDirectoryName(path), "trace.log")).Trim());
        }

        [Fact]
        public void UninstallOutlookConnectorRunsTheConnectorUnregistration()
        {
            // The compiled connector is all that is needed; its path is not used.
            this.Program("DesktopSearchOutlookConnector.exe");
            Assert.Equal(ActionResult.Success, Run(CustomActions.UninstallOutlookConnector, "INSTALLLOCATION=" + this.dir).Item1);
            // The trace.log beside the connector holds the arguments it was given.
            Assert.Equal("--unregserver", File.ReadAllText(Path.Combine(this.dir, "trace.log")).Trim());
        }

        /// <summary>
        /// Each string is split at its first '=', so "CustomActionData=a=b" gives the key
        /// CustomActionData and the value "a=b". A string without '=' makes Substring throw, and a
        /// repeated key makes ToDictionary throw. The StringWriter collects everything the session
        /// logs or shows.
        /// </summary>
        private static Tuple<ActionResult, string> Run(Func<Session, ActionResult> action, params string[] properties)
        {
            var output = new StringWriter();
            var session = new Session(properties.ToDictionary(p => p.Substring(0, p.IndexOf('=')), p => p.Substring(p.IndexOf('=') + 1)), output);
            return Tuple.Create(action(session), output.ToString());
        }

        private static string ReadNode(string file, string path)
        {
            var document = new XmlDocument();
            document.Load(file);
            // A path that matches no node gives null here, so the test fails with an exception
            // rather than an empty string.
            return document.SelectSingleNode(path).InnerText;
        }

        private string Program(string name)
        {
            var path = Path.Combine(this.dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // gcc compiles fakeapp.c from the working directory into the requested path, and the
            // wait makes sure the output exists before it is returned.
            Process.Start("gcc", "-o \"" + path + "\" fakeapp.c").WaitForExit();
            return path;
        }

        private Process Start(string path)
        {
            // Every process started here is recorded, so that Dispose stops it if it is still
            // running.
            var process = Process.Start(path);
            this.started.Add(process);
            return process;
        }
    }
}
