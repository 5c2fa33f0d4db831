/*
 * Runs each job of the tool end to end. Every test writes Excel registry values under its own
 * made-up version, feeds its answers to the console prompts as text, and runs the manager that
 * CompositionRoot builds. It then checks the exit code, the console output and the OPEN values
 * left behind. Run keeps the root in _root, so assertions and Dispose can reach the certificate
 * and the log file it produced. xUnit makes a new instance for each test and calls Dispose after
 * it, which deletes the version key and the add-in file, restores PATH and takes the certificate
 * out of the machine stores.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using DisablePELLEZOAddin;
using Microsoft.Win32;
using Xunit;

// the tests share the console, the registry and PATH
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ManagePELLEZOAddin.Tests
{
    /// <summary>
    /// Each job of the tool run through AddinManager as CompositionRoot joins it, in Mono's
    /// registry of the tests' own HOME (tests.runsettings), under an Excel version that each test
    /// makes and removes.
    /// </summary>
    public class AddinManagerTests : IDisposable
    {
        /// <summary>
        /// Every key the tests make sits under this version, so Dispose can delete all of them by
        /// deleting one key.
        /// </summary>
        const string CVersion = "90.0";
        const string CExcelKey = @"Software\Microsoft\Office\" + CVersion + @"\Excel";
        /// <summary>
        /// The machine stores that /e is expected to fill; the enable test and Dispose both walk
        /// this same list.
        /// </summary>
        static readonly StoreName[] CStores = { StoreName.TrustedPublisher, StoreName.AuthRoot };
        /// <summary>
        /// Quoted the way the OPEN values are stored. The disable and reuse tests show the tool
        /// treats this .xla path as the add-in's own entry.
        /// </summary>
        const string COldAddin = "\"C:\\old\\Data_Curve_Fit_Creator.xla\"";

        /// <summary>
        /// The add-in file sits beside the tool's assembly; tests that need it write it empty, and
        /// Dispose deletes it whether or not it was made.
        /// </summary>
        readonly string _addinFile = Path.Combine(Path.GetDirectoryName(typeof(AddinAdder).Assembly.Location), AddinAdder.CAddinFilename);
        /// <summary>
        /// Read once at construction so Dispose can undo the PATH changes made by the menu tests.
        /// </summary>
        readonly string _path = Environment.GetEnvironmentVariable("PATH");
        readonly MessageRecorder _dialogs = new MessageRecorder();
        /// <summary>
        /// Set by Run and left null by tests that build their own objects, hence the
        /// null-conditional access in Dispose.
        /// </summary>
        CompositionRoot _root;

        public void Dispose()
        {
            // The false argument keeps this from throwing when a test never created the version
            // key, as in the test without Excel.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\" + CVersion, false);
            File.Delete(_addinFile);
            Environment.SetEnvironmentVariable("PATH", _path);
            // /e adds the certificate to the machine's stores: take it out again
            X509Certificate2 cert = _root?.DCertInstaller.Cert;
            if (cert != null)
            {
                foreach (StoreName storeName in CStores)
                {
                    var store = new X509Store(storeName, StoreLocation.LocalMachine);
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(cert);
                    store.Close();
                }
            }
        }

        /// <summary>
        /// Compares by thumbprint, because the store returns its own certificate objects rather
        /// than the instance the installer holds.
        /// </summary>
        static bool IsInStore(StoreName storeName, X509Certificate2 cert)
        {
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            return store.Certificates.Cast<X509Certificate2>().Any(c => c.Thumbprint == cert.Thumbprint);
        }

        /// <summary>
        /// Stands in for the message box, so no test waits on a dialog
        /// </summary>
        class MessageRecorder : IInteraction
        {
            /// <summary>
            /// Stays null when no dialog is shown, which the silent test checks.
            /// </summary>
            public string Msg;
            public bool IsError;

            public void MessageBoxSimple(string msg, bool isError)
            {
                Msg = msg;
                IsError = isError;
            }
        }

        /// <summary>
        /// The first value is named OPEN and the rest OPEN1, OPEN2 and so on, e.g. ("a","b") gives
        /// OPEN=a and OPEN1=b. With no arguments only the empty Options key is made, and the tool
        /// still counts that as an installed version.
        /// </summary>
        static void MakeExcel(params string[] openValues)
        {
            RegistryKey options = Registry.CurrentUser.CreateSubKey(CExcelKey + @"\Options");
            for (int i = 0; i < openValues.Length; i++)
            {
                options.SetValue("OPEN" + (i > 0 ? i.ToString() : ""), openValues[i]);
            }
        }

        static string[] OpenValues()
        {
            RegistryKey options = Registry.CurrentUser.OpenSubKey(CExcelKey + @"\Options");
            // Returns sorted name=value pairs so one array comparison checks both the slots and
            // their contents.
            return options.GetValueNames().OrderBy(n => n).Select(n => n + "=" + options.GetValue(n)).ToArray();
        }

        (int exitCode, string output) Run(string input, params string[] args)
        {
            // Each newline answers one prompt, and the last one answers the closing Press Enter; a
            // new root is built for every run.
            Console.SetIn(new StringReader(input));
            var output = new StringWriter();
            Console.SetOut(output);
            _root = new CompositionRoot();
            IAddinManager manager = _root.GetStdAddinManager();
            manager.Interaction = _dialogs;
            int exitCode = manager.RunTasks(args);
            return (exitCode, output.ToString());
        }

        [Fact]
        public void Help_ShowsUsage()
        {
            // Showing the usage ends with exit code 1, not 0.
            var (exitCode, output) = Run("\n\n", "/?");
            Assert.Equal(1, exitCode);
            Assert.Contains("Usage: ManagePELLEZOAddin", output);
        }

        [Fact]
        public void UnknownArgument_ShowsErrorAndHelp()
        {
            var (exitCode, output) = Run("\n\n", "/x");
            Assert.Equal(-1, exitCode);
            Assert.Contains("Invalid argument(s) provided.", output);
            Assert.Contains("Usage: ManagePELLEZOAddin", output);
        }

        [Fact]
        public void NoActionArgument_AnswersChooseDisable()
        {
            MakeExcel(COldAddin);
            // add? N, disable? Y, menu? N, verbose? N, log? N, continue? Y, Enter
            var (exitCode, output) = Run("N\nY\nN\nN\nN\nY\n\n");
            Assert.Equal(0, exitCode);
            Assert.Contains("Removal of PELLEZO Add-in registry entries completed successfully.", output);
            Assert.Empty(OpenValues());
        }

        [Fact]
        public void NoActionArgument_QCancels()
        {
            // Q at the first prompt ends the run with 10 before anything is changed.
            var (exitCode, output) = Run("Q\n\n");
            Assert.Equal(10, exitCode);
            Assert.Contains("Cancelled.", output);
        }

        [Fact]
        public void Info_ListsVersionsAndEntries_RemovesNothing()
        {
            MakeExcel("\"C:\\other\\a.xla\"", COldAddin);
            // In this key the value name is the add-in path and its data is empty.
            Registry.CurrentUser.CreateSubKey(CExcelKey + @"\Add-in Manager").SetValue(@"C:\old\Data_Curve_Fit_Creator.xla", "");
            var (exitCode, output) = Run("Y\n\n", "/i");
            Assert.Equal(0, exitCode);
            Assert.Contains("Found Excel version " + CVersion, output);
            Assert.Contains(@"options|OPEN1] = " + COldAddin, output);
            Assert.Contains(@"add-in manager|C:\old\Data_Curve_Fit_Creator.xla]", output);
            // /i only reports: both OPEN values are still there.
            Assert.Equal(2, OpenValues().Length);
        }

        [Fact]
        public void Enable_WritesNextFreeOpenEntry_AndInstallsCertificate()
        {
            File.WriteAllText(_addinFile, "");
            MakeExcel("\"C:\\other\\a.xla\"");
            var (exitCode, output) = Run("Y\n\n", "/e");
            Assert.Equal(0, exitCode);
            Assert.Contains("PELLEZO Add-in added successfully.", output);
            // OPEN is taken, so the add-in goes into the next free slot, OPEN1, with its path in
            // quotes.
            Assert.Equal(new[] { "OPEN=\"C:\\other\\a.xla\"", "OPEN1=\"" + _addinFile + "\"" }, OpenValues());
            Assert.All(CStores, storeName => Assert.True(IsInStore(storeName, _root.DCertInstaller.Cert)));
        }

        [Fact]
        public void Enable_ReusesTheAddinsExistingOpenEntry()
        {
            File.WriteAllText(_addinFile, "");
            MakeExcel("\"C:\\other\\a.xla\"", COldAddin, "\"C:\\other\\b.xla\"");
            // /s asks nothing, so no input is needed. The old add-in's OPEN1 is overwritten in
            // place instead of a new OPEN3 being added.
            Run("", "/e/s");
            Assert.Equal(new[] { "OPEN=\"C:\\other\\a.xla\"", "OPEN1=\"" + _addinFile + "\"", "OPEN2=\"C:\\other\\b.xla\"" }, OpenValues());
        }

        [Fact]
        public void Enable_WithoutExcel_Returns99()
        {
            File.WriteAllText(_addinFile, "");
            var (exitCode, output) = Run("Y\n\n", "/e");
            // No Options key exists under any version here, which gives 99.
            Assert.Equal(99, exitCode);
            Assert.Contains("No versions of Excel were found installed", output);
        }

        [Fact]
        public void Enable_WithoutAddinFileBesideProgram_SaysError()
        {
            MakeExcel();
            var (exitCode, output) = Run("Y\n\n", "/e");
            // Excel is present but the add-in file is not, which gives -2 and leaves no OPEN
            // value.
            Assert.Equal(-2, exitCode);
            Assert.Contains("PELLEZO Add-in file [Data_Curve_Fit_Creator.xlam] not found", output);
            Assert.Contains("Unable to add PELLEZO Add-in.", output);
            Assert.Empty(OpenValues());
        }

        [Fact]
        public void Disable_RemovesAddinEntries_KeepsOthersWithoutGap()
        {
            // Trace: OPEN and OPEN2 point to the add-in and go. The survivors a, b and c move down
            // to OPEN, OPEN1 and OPEN2, so the numbering stays unbroken.
            MakeExcel(COldAddin, "\"C:\\other\\a.xla\"", "\"/x/Data_Curve_Fit_Creator.xlam\"", "\"C:\\other\\b.xla\"", "\"C:\\other\\c.xla\"");
            RegistryKey manager = Registry.CurrentUser.CreateSubKey(CExcelKey + @"\Add-in Manager");
            manager.SetValue(@"C:\old\Data_Curve_Fit_Creator.xla", "");
            manager.SetValue(@"C:\other\z.xla", "");
            var (exitCode, output) = Run("Y\n\n", "/d");
            Assert.Equal(0, exitCode);
            Assert.Contains("Removal of PELLEZO Add-in registry entries completed successfully.", output);
            Assert.Equal(new[] { "OPEN=\"C:\\other\\a.xla\"", "OPEN1=\"C:\\other\\b.xla\"", "OPEN2=\"C:\\other\\c.xla\"" }, OpenValues());
            // In Add-in Manager only the add-in's own value is removed; other entries stay.
            Assert.Equal(new[] { @"C:\other\z.xla" }, Registry.CurrentUser.OpenSubKey(CExcelKey + @"\Add-in Manager").GetValueNames());
        }

        [Fact]
        public void RemoveAllKeysNow_EntriesInAscendingOrder_LeavesNoGap()
        {
            MakeExcel(COldAddin, "\"C:\\other\\a.xla\"", "\"/x/Data_Curve_Fit_Creator.xlam\"", "\"C:\\other\\b.xla\"");
            // Builds the finder directly so the removal order can be set before RemoveAllKeysNow
            // runs.
            var finder = new OfficeAddinRegKeyFinder(Global.CApp, Global.CPiecesToFind, new ConsoleLoggerStd(new ConsoleColorWriterStd()) { IsSilent = true });
            Assert.True(finder.FindAllAddinRootRegKeys(true));
            // Windows lists OPEN values in the order they were written
            finder.DicKeysToDelPerVersion[CVersion].Sort((x, y) => string.CompareOrdinal(x.Key, y.Key));
            Assert.True(finder.RemoveAllKeysNow());
            // Trace: OPEN and OPEN2 are removed; a moves from OPEN1 to OPEN and b from OPEN3 to
            // OPEN1.
            Assert.Equal(new[] { "OPEN=\"C:\\other\\a.xla\"", "OPEN1=\"C:\\other\\b.xla\"" }, OpenValues());
        }

        [Fact]
        public void Menu_RunsCleanerThroughCscript()
        {
            MakeExcel();
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs up from the test binaries until it reaches a folder that holds a stubs
            // directory.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }

            // The stubs directory is put first, so the tool's cscript call resolves there.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs") + Path.PathSeparator + _path);
            var (exitCode, output) = Run("Y\n\n", "/m");
            Assert.Equal(0, exitCode);
            Assert.Contains("CleanEvreliaMenus.vbs]", output);
            Assert.Contains("PELLEZO Add-in menu cleaning of Excel completed successfully.", output);
        }

        [Fact]
        public void Menu_WithoutCscript_SaysError()
        {
            MakeExcel();
            // A PATH with nothing on it means cscript.exe cannot be found, which gives -2.
            Environment.SetEnvironmentVariable("PATH", "/nonexistent");
            var (exitCode, output) = Run("Y\n\n", "/m");
            Assert.Equal(-2, exitCode);
            Assert.Contains("Failed to clean add-in menu entries [Could not run menu cleaning script with cscript.exe", output);
        }

        [Fact]
        public void VerboseAndLog_ShowDetailsAndWriteTimedLogFile()
        {
            MakeExcel(COldAddin, "\"C:\\other\\a.xla\"");
            var (exitCode, output) = Run("Y\n\n", "/d/v/l");
            Assert.Equal(0, exitCode);
            // Only /v prints the move of a from OPEN1 down to OPEN.
            Assert.Contains("Moved down add-in entries of version " + CVersion + ": OPEN1 -> OPEN", output);
            string[] log = File.ReadAllLines(_root.CLogger.LogFn);
            File.Delete(_root.CLogger.LogFn);
            // the messages from before the log file was set up are there too
            Assert.Contains(log, line => line.EndsWith("[Cool] You selected the following options:"));
            string moved = log.Single(line => line.Contains("[Info] Moved down add-in entries"));
            // Each log line starts with a 23-character timestamp; the check accepts any time in
            // the last five minutes.
            DateTime loggedAt = DateTime.ParseExact(moved.Substring(0, 23), "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            Assert.InRange(loggedAt, DateTime.Now.AddMinutes(-5), DateTime.Now);
        }

        [Fact]
        public void VerboseDetails_HiddenWithoutVerbose()
        {
            MakeExcel(COldAddin, "\"C:\\other\\a.xla\"");
            var (_, output) = Run("Y\n\n", "/d");
            // The same removal without /v prints no move details.
            Assert.DoesNotContain("Moved down", output);
        }

        [Fact]
        public void Quiet_AsksNothing_ShowsFinalResultInDialog()
        {
            MakeExcel(COldAddin);
            // /q asks nothing and reports the result through IInteraction instead of the console
            // prompt.
            var (exitCode, output) = Run("", "/d/q");
            Assert.Equal(0, exitCode);
            Assert.DoesNotContain("Press <Enter>", output);
            Assert.Equal("Removal of PELLEZO Add-in registry entries completed successfully.", _dialogs.Msg);
            Assert.False(_dialogs.IsError);
        }

        [Fact]
        public void Silent_AsksNothing_ShowsNothing()
        {
            MakeExcel(COldAddin);
            // /s writes nothing and shows no dialog, yet the entry is still removed.
            var (exitCode, output) = Run("", "/d/s");
            Assert.Equal(0, exitCode);
            Assert.Equal("", output);
            Assert.Null(_dialogs.Msg);
            Assert.Empty(OpenValues());
        }

        [Theory]
        [InlineData("/e/d", 1001)]
        [InlineData("/e/i", 1022)]
        [InlineData("/i/d", 1032)]
        public void RefusedCombinations(string args, int expectedExitCode)
        {
            Assert.Equal(expectedExitCode, Run("Y\n\n", args).exitCode);
        }

        [Fact]
        public void ReadArgs_SplitsCombined_MatchesPrefixes_RefusesUnknown()
        {
            var argReader = new ArgReader(new ConsoleLoggerStd(new ConsoleColorWriterStd()));
            // "/e/v" is split into two switches, and "/Log" still sets Log.
            Assert.True(argReader.ReadArgs(new[] { "/e/v", "/Log" }));
            Assert.True(argReader.EnableAddin && argReader.Verbose && argReader.Log);
            Assert.False(argReader.DisableAddin || argReader.Info);
            // A bare "e" with no slash is refused, so the whole call fails.
            Assert.False(new ArgReader(argReader.ConsoleLogger).ReadArgs(new[] { "/e", "e" }));
        }
    }
}
