/*
 * Run the repair classes against real files in a per-test temp folder and a scratch Office key in
 * the current user's registry. The constructor wipes that key and registers the add-in once, so
 * every test starts from one known entry, and Dispose removes the folder. MakeWorkbook builds a
 * minimal package holding only an external link part whose relationships point at the given
 * targets. LinkPartText reads those relationships back after an upgrade. The other tests cover the
 * folder search, preferences, logger, backup naming and the embedded help page.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Threading;
using System.Threading.Tasks;
using ConvertToEVRELIA270.Interfaces;
using Microsoft.Win32;
using Xunit;

namespace ConvertToEVRELIA270.Tests
{
    /// <summary>
    /// The workbook repair classes, joined as ViewModelFactory joins them. Mono's registry is kept
    /// under the tests' own HOME (tests.runsettings); the tests are in one class, so they run one
    /// after another over its keys.
    /// </summary>
    public class WorkbookRepairTests : IDisposable
    {
        const string LocalAddin = @"C:\Program Files\EVRELIA\Data_Curve_Fit_Creator.xlam";
        const string OfficeKey = @"Software\Microsoft\Office";
        static readonly string[] ExcelExtensions = { ".xls", ".xlsx", ".xlsm" };
        /// <summary>
        /// A new GUID for each instance; xUnit makes one instance per test, so no test sees
        /// another's files.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "ConvertToEVRELIA270.Tests", Guid.NewGuid().ToString("N"));
        readonly SimpleLogger _logger;
        readonly SimpleBackup _backup;

        public WorkbookRepairTests()
        {
            Directory.CreateDirectory(_dir);
            // False lets the call pass when the key is missing, as on a first run.
            Registry.CurrentUser.DeleteSubKeyTree(OfficeKey, false);
            // Stored in quotes; the add-in path test expects the lookup to return it without them.
            SetOpenValue("16.0", "OPEN", "\"" + LocalAddin + "\"");
            _logger = new SimpleLogger(Path.Combine(_dir, "repair.log"));
            // The backup folder is only named here; the no-update test relies on its not existing
            // until a copy is made.
            _backup = new SimpleBackup { BackupFolder = Path.Combine(_dir, "Backup") };
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void Workbook_linking_to_the_addin_elsewhere_is_upgraded_after_a_backup()
        {
            string fn = MakeWorkbook("Fits.xlsx", "file:///D:/Elsewhere/Data_Curve_Fit_Creator.xlam");
            byte[] original = File.ReadAllBytes(fn);
            var updater = MakeUpdater(fn);

            Assert.True(updater.InspectFile());
            Assert.Equal(FileUpdateState.InspectedOKUpdatesNeeded, updater.State);
            Assert.Equal(1, updater.UpgradeFile());

            Assert.Equal(FileUpdateState.FinishedUpdatedOK, updater.State);
            Assert.Contains("Target=\"file:///" + LocalAddin + "\"", LinkPartText(fn));
            // The backup must hold the bytes from before the upgrade.
            Assert.Equal(original, File.ReadAllBytes(Path.Combine(_dir, "Backup", "Fits.xlsx")));

            string two = MakeWorkbook("Two.xlsx", "file:///D:/A/Data_Curve_Fit_Creator.xlam", "file:///E:/B/Data_Curve_Fit_Creator.xla");
            var bothLinks = MakeUpdater(two);
            Assert.True(bothLinks.InspectFile());
            Assert.Equal(1, bothLinks.UpgradeFile());
            // Splitting on the new target gives one piece more than there are matches. Both links
            // rewritten, the .xla one included, give three pieces, so the count is 2.
            Assert.Equal(2, LinkPartText(two).Split(new[] { "Target=\"file:///" + LocalAddin + "\"" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void Workbook_linking_to_the_local_addin_needs_no_update()
        {
            // The same path as LocalAddin, only written as a URI with an escaped space, counts as
            // already local.
            string fn = MakeWorkbook("Local.xlsm", "file:///C:/Program%20Files/EVRELIA/Data_Curve_Fit_Creator.xlam");
            byte[] original = File.ReadAllBytes(fn);
            var updater = MakeUpdater(fn);

            Assert.True(updater.InspectFile());
            Assert.Equal(FileUpdateState.InspectedOKNoUpdateNeeded, updater.State);
            Assert.Equal(0, updater.UpgradeFile());
            Assert.Equal(original, File.ReadAllBytes(fn));
            // Nothing changed, so no backup was made and the folder was never created.
            Assert.False(Directory.Exists(_backup.BackupFolder));
        }

        [Fact]
        public void Workbooks_that_cannot_be_inspected_fail_with_a_message()
        {
            string xls = Path.Combine(_dir, "Old.xls");
            // A short file under an .xls name, which inspection must reject as the unsupported
            // binary type.
            File.WriteAllBytes(xls, new byte[] { 0xD0, 0xCF, 0x11, 0xE0 });
            var oldFormat = MakeUpdater(xls);
            var missing = MakeUpdater(Path.Combine(_dir, "Missing.xlsx"));

            Assert.False(oldFormat.InspectFile());
            Assert.Equal(FileUpdateState.BinaryFileTypeNotSupported, oldFormat.State);
            Assert.StartsWith("This Excel file format is too old", oldFormat.ErrMsg);
            Assert.False(missing.InspectFile());
            Assert.Equal(FileUpdateState.InspectFailed, missing.State);
            Assert.Equal("The specified file was not found.", missing.ErrMsg);
        }

        [Fact]
        public void Without_the_addin_in_Excels_entries_the_workbook_cannot_be_repaired()
        {
            // Undoes the entry the constructor wrote, so the add-in is registered for no Excel
            // version.
            Registry.CurrentUser.DeleteSubKeyTree(OfficeKey, false);
            var updater = MakeUpdater(MakeWorkbook("Fits.xlsx", "file:///D:/Elsewhere/Data_Curve_Fit_Creator.xlam"));

            Assert.False(updater.InspectFile());
            Assert.Contains("not found on system", updater.ErrMsg);
        }

        [Fact]
        public void Addin_path_comes_from_the_newest_Excel_version_without_quotes()
        {
            // Three OPEN entries over two versions, plus a Common key that names no version. The
            // expected answer is the 16.0 entry naming the add-in, not the one under 9.0 and not
            // the other 16.0 add-in.
            SetOpenValue("9.0", "OPEN", "\"C:\\Old\\Data_Curve_Fit_Creator.xla\"");
            SetOpenValue("16.0", "OPEN", "\"C:\\Tools\\Solver.xlam\"");
            SetOpenValue("16.0", "OPEN1", "\"" + LocalAddin + "\"");
            Registry.CurrentUser.CreateSubKey(OfficeKey + @"\Common").Dispose();

            Assert.Equal(LocalAddin, new SysUtil(_logger).GetEVRELIAInstallDir());
        }

        [Fact]
        public async Task FileSearcher_finds_Excel_files_in_subfolders_only_when_recursing()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "a", "b"));
            // Only top.xlsx matches without recursing. With recursion, mid.XLSM and deep.xls join
            // for a count of 3, which also shows that the extension match ignores case; notes.txt
            // never matches.
            foreach (string fn in new[] { "top.xlsx", "notes.txt", @"a/mid.XLSM", @"a/b/deep.xls" })
            {
                // Empty files suffice, as the search goes by name.
                File.WriteAllText(Path.Combine(_dir, fn), "");
            }
            var searcher = new FileSearcher { RootFolder = _dir, Ext = ExcelExtensions };

            Assert.True(await searcher.FindFilesNow(CancellationToken.None));
            Assert.Single(searcher.ColFilesFound);
            searcher.Recurse = true;
            Assert.True(await searcher.FindFilesNow(CancellationToken.None));
            Assert.Equal(3, searcher.ColFilesFound.Count);
            Assert.Equal(FileSearchState.FinishedSearchOK, searcher.State);
        }

        [Fact]
        public async Task FileSearcher_cancelled_while_searching_finds_nothing()
        {
            File.WriteAllText(Path.Combine(_dir, "top.xlsx"), "");
            var searcher = new FileSearcher { RootFolder = _dir, Ext = ExcelExtensions, Recurse = true };
            var cancel = new CancellationTokenSource();
            // Cancels as soon as PropertyChanged reports BusySearching, so the token fires while
            // the search runs.
            searcher.PropertyChanged += (sender, e) =>
            {
                if (searcher.State == FileSearchState.BusySearching) { cancel.Cancel(); }
            };

            Assert.False(await searcher.FindFilesNow(cancel.Token));
            Assert.Equal(FileSearchState.FinishedSearchCancelled, searcher.State);
            // The cancelled search keeps none of what it found before the cancel.
            Assert.Empty(searcher.ColFilesFound);
        }

        [Fact]
        public void Prefs_written_are_read_back()
        {
            var prefs = new Prefs { LogEnabled = false, BackupEnabled = false, LogPath = "/tmp/x/repair.log", BackupFolder = "/tmp/x/Backup", LogThreshold = 2 };
            // PrefFilename lies outside the test folder, so any content there is saved first and,
            // in finally, either put back or the file deleted.
            string saved = File.Exists(prefs.PrefFilename) ? File.ReadAllText(prefs.PrefFilename) : null;
            try
            {
                Assert.True(prefs.WritePrefs(), prefs.ErrMsg);
                var read = new Prefs();
                Assert.True(read.ReadPrefs());
                // The preferences read back must serialize to the same XML as those written.
                Assert.Equal(prefs.PrefsToXmlString(prefs), read.PrefsToXmlString(read));
            }
            finally
            {
                if (saved == null) { File.Delete(prefs.PrefFilename); } else { File.WriteAllText(prefs.PrefFilename, saved); }
            }
        }

        [Fact]
        public void Logger_writes_within_its_threshold_and_only_while_enabled()
        {
            // Info falls below the Warning threshold and the error comes while the logger is off,
            // so only the warning line is written.
            _logger.LogThreshold = LogPriority.Warning;
            _logger.LogInfo("info");
            _logger.LogWarning("warning");
            _logger.IsEnabled = false;
            _logger.LogError("error while off");

            string line = Assert.Single(File.ReadAllLines(_logger.Filename));
            Assert.StartsWith("[2][", line);
            Assert.EndsWith("] warning", line);
        }

        [Fact]
        public void Backup_keeps_earlier_copies_under_numbered_names()
        {
            string fn = Path.Combine(_dir, "Book1.xlsx");
            File.WriteAllText(fn, "workbook");

            Assert.Equal(Path.Combine(_backup.BackupFolder, "Book1.xlsx"), _backup.BackupFile(fn));
            // The first copy took Book1.xlsx, so the second gets the number 2.
            Assert.Equal(Path.Combine(_backup.BackupFolder, "Book1 (2).xlsx"), _backup.BackupFile(fn));
            _backup.OverwriteBackupFiles = true;
            // With overwriting on, the plain name is reused.
            Assert.Equal(Path.Combine(_backup.BackupFolder, "Book1.xlsx"), _backup.BackupFile(fn));
            _backup.BackupFolder = string.Empty;
            // An empty folder cannot be created, so the call fails and leaves a message.
            Assert.Equal(string.Empty, _backup.BackupFile(fn));
            Assert.NotEmpty(_backup.ErrMsg);
        }

        [Fact]
        public void Help_page_is_embedded_in_the_program()
        {
            var sysUtil = new SysUtil(_logger);

            Assert.Contains("<h2>Workbook Repair Utility</h2>", sysUtil.GetEmbeddedFileText("Help.html"));
            Assert.Null(sysUtil.GetEmbeddedFileText("Missing.html"));
            Assert.NotEmpty(sysUtil.ErrMsg);
        }

        static void SetOpenValue(string version, string name, string value)
        {
            // CreateSubKey also opens an existing key, so several values can go under one version.
            using (var key = Registry.CurrentUser.CreateSubKey(OfficeKey + @"\" + version + @"\Excel\Options"))
            {
                key.SetValue(name, value);
            }
        }

        ExcelExternalLinkUpdater MakeUpdater(string fn)
        {
            return new ExcelExternalLinkUpdater(fn, _logger, _backup, new SysUtil(_logger));
        }

        /// <summary>
        /// A workbook whose external link part links to the add-in at each of linkTargets.
        /// </summary>
        string MakeWorkbook(string name, params string[] linkTargets)
        {
            string fn = Path.Combine(_dir, name);
            // FileMode.Create replaces any earlier file of that name.
            using (var package = Package.Open(fn, FileMode.Create))
            {
                var link = package.CreatePart(new Uri("/xl/externalLinks/externalLink1.xml", UriKind.Relative),
                    "application/vnd.openxmlformats-officedocument.spreadsheetml.externalLink+xml");
                using (var writer = new StreamWriter(link.GetStream()))
                {
                    writer.Write("<externalLink><externalBook r:id=\"rId1\"/></externalLink>");
                }
                foreach (string linkTarget in linkTargets)
                {
                    // Each target becomes an external relationship of the link part, kept in its
                    // .rels part, which LinkPartText reads.
                    link.CreateRelationship(new Uri(linkTarget), TargetMode.External,
                        "http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLinkPath");
                }
            }
            return fn;
        }

        static string LinkPartText(string fn)
        {
            using (var package = Package.Open(fn, FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(package.GetPart(new Uri("/xl/externalLinks/_rels/externalLink1.xml.rels", UriKind.Relative)).GetStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
