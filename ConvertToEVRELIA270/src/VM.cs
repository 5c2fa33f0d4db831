/*
 * Holds everything MainWindow shows and does: the saved preferences, mirrored into the live logger
 * and backup, and a list of one updater per workbook. Adding files, by dialog or by folder search,
 * skips names already listed and inspects the new ones on a thread-pool thread. Processing runs
 * UpgradeFile on the chosen files there too and then posts a count to Results. After every await
 * the code is back on the UI thread, so the list and the dialogs are touched only there. The
 * header check box follows the files through each file's IsSelectedChanged, and Close writes the
 * preferences before asking the window to close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ConvertToEVRELIA270.Interfaces;

namespace ConvertToEVRELIA270
{
    /// <summary>
    /// View model of MainWindow: each control binds to a property or command here. Inspections and
    /// updates run in the background; the file list and the dialogs stay on the UI thread.
    /// </summary>
    public class VM : INotifyPropertyChanged
    {
        private readonly IPrefs _prefs;
        private readonly ISimpleLogger _logger;
        private readonly ISimpleBackup _backup;
        private readonly ISysUtil _sysUtil;
        private readonly IInteraction _interaction;
        private readonly IFileSearcher _fileSearcher;
        /// <summary>
        /// Replaced by each folder search, so CancelFindCommand always cancels the latest one; the
        /// first instance gives a cancel made before any search a source to act on.
        /// </summary>
        private CancellationTokenSource _findCancel = new CancellationTokenSource();
        private bool _isSearching = false;
        /// <summary>
        /// Starts true, which is also what FollowFileSelection computes for an empty list, because
        /// All over no files is true.
        /// </summary>
        private bool? _allFilesSelected = true;
        private string _results = string.Empty;

        internal VM(IPrefs prefs, ISimpleLogger logger, ISimpleBackup backup, ISysUtil sysUtil, IInteraction interaction, IFileSearcher fileSearcher)
        {
            _prefs = prefs;
            _logger = logger;
            _backup = backup;
            _sysUtil = sysUtil;
            _interaction = interaction;
            _fileSearcher = fileSearcher;
            Files = new ObservableCollection<IExcelExternalLinkUpdater>();

            // The saved preferences are set on the logger and the backup.
            _logger.Filename = prefs.LogPath;
            _logger.IsEnabled = prefs.LogEnabled;
            // The preference is stored as a number and cast to LogPriority.
            _logger.LogThreshold = (LogPriority)prefs.LogThreshold;
            _backup.BackupFolder = prefs.BackupFolder;
            _backup.IsEnabled = prefs.BackupEnabled;
        }

        /// <summary>
        /// Raised by Close once the preferences are written; the window closes itself.
        /// </summary>
        public event EventHandler CloseWindowRequest;

        #region Bound properties

        /// <summary>
        /// This setter and the two below write the preference, which Close saves, and push the same
        /// value into the live logger or backup so that it counts at once. They notify even when
        /// the value is unchanged.
        /// </summary>
        public bool LogEnabled
        {
            get { return _prefs.LogEnabled; }
            set
            {
                _prefs.LogEnabled = value;
                _logger.IsEnabled = value;
                NotifyPropChanged("LogEnabled");
            }
        }

        public string LogFilename
        {
            get { return _prefs.LogPath; }
            set
            {
                _prefs.LogPath = value;
                _logger.Filename = value;
                NotifyPropChanged("LogFilename");
            }
        }

        public string BackupFolder
        {
            get { return _prefs.BackupFolder; }
            set
            {
                _prefs.BackupFolder = value;
                _backup.BackupFolder = value;
                NotifyPropChanged("BackupFolder");
            }
        }

        public ObservableCollection<IExcelExternalLinkUpdater> Files { get; private set; }

        /// <summary>
        /// True while a folder search runs; it shows gridDialogFileSearch.
        /// </summary>
        public bool IsSearching
        {
            get { return _isSearching; }
            private set
            {
                _isSearching = value;
                NotifyPropChanged("IsSearching");
            }
        }

        /// <summary>
        /// True or false selects or clears every listed file; null while only some are selected.
        /// </summary>
        public bool? AllFilesSelected
        {
            get { return _allFilesSelected; }
            set
            {
                // The field is set and announced before the files change; a null value is stored
                // but leaves every file's selection as it is.
                if (_allFilesSelected != value)
                {
                    _allFilesSelected = value;
                    NotifyPropChanged("AllFilesSelected");
                    if (value.HasValue)
                    {
                        foreach (var file in Files)
                        {
                            file.IsSelected = value.Value;
                        }
                    }
                }
            }
        }

        public string Results
        {
            get { return _results; }
            private set
            {
                _results = value;
                NotifyPropChanged("Results");
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Every read of a command property builds a new RelayCommand, and the lambdas read paths
        /// and lists when the command runs, not when it is built.
        /// </summary>
        public ICommand BrowseLogFileCommand { get { return new RelayCommand(BrowseLogFile); } }
        public ICommand OpenLogFileCommand { get { return new RelayCommand(() => OpenWithOwnProgram(LogFilename, File.Exists(LogFilename), "log file")); } }
        public ICommand ClearLogFileCommand { get { return new RelayCommand(ClearLogFile); } }
        public ICommand BrowseBackupFolderCommand { get { return new RelayCommand(BrowseBackupFolder); } }
        public ICommand OpenBackupFolderCommand { get { return new RelayCommand(() => OpenWithOwnProgram(BackupFolder, Directory.Exists(BackupFolder), "backup folder")); } }
        public ICommand ClearBackupFolderCommand { get { return new RelayCommand(ClearBackupFolder); } }
        public ICommand AddFilesCommand { get { return new RelayCommand(() => AddAndInspectFiles(_interaction.BrowseForExcelFiles("Select the Excel files to repair"))); } }
        public ICommand AddFoldersCommand { get { return new RelayCommand(AddFolder); } }
        public ICommand CancelFindCommand { get { return new RelayCommand(() => _findCancel.Cancel()); } }
        /// <summary>
        /// ToList takes the selection first, because RemoveFiles then changes Files, which
        /// enumerating Files directly would not allow.
        /// </summary>
        public ICommand RemoveSelectedCommand { get { return new RelayCommand(() => RemoveFiles(Files.Where(f => f.IsSelected).ToList())); } }
        public ICommand RemoveAllCommand { get { return new RelayCommand(() => RemoveFiles(Files.ToList())); } }
        public ICommand ProcessSelectedNowCommand { get { return new RelayCommand(() => ProcessFiles(Files.Where(f => f.IsSelected).ToList())); } }
        public ICommand ProcessAllNowCommand { get { return new RelayCommand(() => ProcessFiles(Files.ToList())); } }
        public ICommand HelpCommand { get { return new RelayCommand(ShowHelp); } }
        public ICommand CloseCommand { get { return new RelayCommand(CloseWindow); } }

        #endregion

        #region Actions

        private void BrowseLogFile()
        {
            string fn = _interaction.BrowseForLogFile(LogFilename);
            if (!string.IsNullOrWhiteSpace(fn))
            {
                LogFilename = fn;
            }
        }

        private void ClearLogFile()
        {
            if (!_interaction.AskYesNoQuestion("Clear the log file [" + LogFilename + "]?"))
            {
                return;
            }

            try
            {
                // A missing log has nothing to clear and gives no message; writing empty text
                // empties the file but keeps it in place.
                if (File.Exists(LogFilename))
                {
                    File.WriteAllText(LogFilename, string.Empty);
                }
            }
            catch (Exception ex)
            {
                _interaction.ShowMsg("Unable to clear the log file: " + ex.Message, MessageBoxImage.Error);
            }
        }

        private void BrowseBackupFolder()
        {
            string folder = _interaction.BrowseForFolder("Select the folder for the backup copies of the workbooks", BackupFolder);
            if (!string.IsNullOrWhiteSpace(folder))
            {
                BackupFolder = folder;
            }
        }

        /// <summary>
        /// Deletes the workbook copies in the backup folder; other files, and subfolders, stay.
        /// </summary>
        private void ClearBackupFolder()
        {
            if (!Directory.Exists(BackupFolder))
            {
                _interaction.ShowMsg("The backup folder [" + BackupFolder + "] is not there yet.", MessageBoxImage.Information);
                return;
            }
            if (!_interaction.AskYesNoQuestion("Delete all workbook copies in the backup folder [" + BackupFolder + "]?  They cannot be got back.", true))
            {
                return;
            }

            try
            {
                // Only the folder's top level is searched, and each extension is lowered before
                // the check, so Book1.XLSX counts if the list holds the lowercase form. A failed
                // delete stops the loop there, and files already deleted stay gone.
                foreach (string fn in Directory.GetFiles(BackupFolder).Where(fn => Global.ExcelExtLinksEnabledAll.Contains(Path.GetExtension(fn).ToLower())))
                {
                    File.Delete(fn);
                }
            }
            catch (Exception ex)
            {
                _interaction.ShowMsg("Unable to clear the backup folder: " + ex.Message, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// isThere is worked out by the command when it runs, so a file or folder created since the
        /// window opened is found.
        /// </summary>
        private void OpenWithOwnProgram(string path, bool isThere, string whatItIs)
        {
            if (!isThere)
            {
                _interaction.ShowMsg("The " + whatItIs + " [" + path + "] is not there yet.", MessageBoxImage.Information);
            }
            else if (!_sysUtil.ProcessStartFile(path))
            {
                _interaction.ShowMsg(_sysUtil.ErrMsg, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Searches the chosen folder and its subfolders for Excel files; Cancel on
        /// gridDialogFileSearch stops the search and adds nothing.
        /// </summary>
        private async void AddFolder()
        {
            // The dialog opens at the last searched folder.
            string folder = _interaction.BrowseForFolder("Select a folder to search, with its subfolders, for Excel files", _fileSearcher.RootFolder);
            if (string.IsNullOrWhiteSpace(folder))
            {
                return;
            }

            _fileSearcher.RootFolder = folder;
            _fileSearcher.Ext = Global.ExcelExtLinksEnabledAll;
            _fileSearcher.Recurse = true;
            // A fresh source for each search, so a cancel aimed at an earlier search does not stop
            // this one.
            _findCancel = new CancellationTokenSource();
            IsSearching = true;
            // Awaited from the UI thread, so the reset of IsSearching and everything after it
            // resume there.
            bool isFound = await _fileSearcher.FindFilesNow(_findCancel.Token);
            IsSearching = false;

            // A search message is shown even when files were found, and those files are still
            // added.
            if (!string.IsNullOrWhiteSpace(_fileSearcher.ErrMsg))
            {
                _interaction.ShowMsg(_fileSearcher.ErrMsg, MessageBoxImage.Warning);
            }

            if (isFound)
            {
                // ToList copies the results before the adding begins.
                AddAndInspectFiles(_fileSearcher.ColFilesFound.ToList());
            }
        }

        /// <summary>
        /// Lists each file not yet listed and inspects the new ones in the background. When any
        /// inspection fails, the summary shows the files that passed beside those that failed.
        /// </summary>
        private async void AddAndInspectFiles(IEnumerable<string> filenames)
        {
            var newFiles = new List<IExcelExternalLinkUpdater>();
            foreach (string fn in filenames)
            {
                // Names match without regard to case, so C:\A.xlsx and c:\a.xlsx count as one.
                // Each kept file joins Files at once, so a name repeated within the same batch is
                // skipped too.
                if (Files.Any(f => string.Compare(f.Filename, fn, StringComparison.InvariantCultureIgnoreCase) == 0))
                {
                    continue;
                }

                var file = new ExcelExternalLinkUpdater(fn, _logger, _backup, _sysUtil);
                file.IsSelectedChanged += (sender, isSelected) => FollowFileSelection();
                Files.Add(file);
                newFiles.Add(file);
            }
            // Run once after the batch, since new files can change the all-selected state.
            FollowFileSelection();

            // ToList inside Task.Run makes every InspectFile call run off the UI thread. Only the
            // new files are inspected, and the ones that fail stay in the list.
            var failed = await Task.Run(() => newFiles.Where(f => !f.InspectFile()).ToList());
            if (failed.Count > 0)
            {
                _interaction.ShowFileInspectSummaryWithErrors(newFiles.Except(failed), failed);
            }
        }

        private void RemoveFiles(List<IExcelExternalLinkUpdater> files)
        {
            foreach (var file in files)
            {
                Files.Remove(file);
            }
            // Removing every file leaves an empty list, which FollowFileSelection turns into true.
            FollowFileSelection();
        }

        /// <summary>
        /// Updates each file that needs it, in the background; a failed update is tried again.
        /// Files still being inspected, or already updated, are left out of the count.
        /// </summary>
        private async void ProcessFiles(List<IExcelExternalLinkUpdater> files)
        {
            // The counters are written only by the background task and read after the await, so no
            // two threads use them at once.
            int updated = 0, noUpdateNeeded = 0, failed = 0;
            await Task.Run(() =>
            {
                foreach (var file in files)
                {
                    switch (file.State)
                    {
                        case FileUpdateState.InspectedOKUpdatesNeeded:
                        case FileUpdateState.FinishedUpdateFailed:
                            // The sign of the result picks the count: above zero is updated, below
                            // zero is failed, and zero is no update needed.
                            int result = file.UpgradeFile();
                            if (result > 0) { updated++; }
                            else if (result < 0) { failed++; }
                            else { noUpdateNeeded++; }
                            break;
                        case FileUpdateState.InspectedOKNoUpdateNeeded:
                            noUpdateNeeded++;
                            break;
                        case FileUpdateState.InspectFailed:
                        case FileUpdateState.BinaryFileTypeNotSupported:
                            failed++;
                            break;
                    }
                }
            });
            // For example, three files of which one is updated, one needs nothing and one failed
            // inspection give "1 file(s) updated, 1 needed no update, 1 failed."
            Results = string.Format("{0} file(s) updated, {1} needed no update, {2} failed.", updated, noUpdateNeeded, failed);
        }

        private void ShowHelp()
        {
            string html = _sysUtil.GetEmbeddedFileText("Help.html");
            // A null text means the help page was not found, and the browser call is then skipped;
            // either failure shows the util's ErrMsg.
            if (html == null || !_sysUtil.OpenHtmlStringInBrowserControl(html))
            {
                _interaction.ShowMsg(_sysUtil.ErrMsg, MessageBoxImage.Error);
            }
        }

        private void CloseWindow()
        {
            // A failed write only warns; the window closes either way.
            if (!_prefs.WritePrefs())
            {
                _interaction.ShowMsg(_prefs.ErrMsg, MessageBoxImage.Warning);
            }
            CloseWindowRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// chkAllFiles follows the files: checked when all are selected, clear when none is.
        /// </summary>
        private void FollowFileSelection()
        {
            // With three files, all three selected gives true, two gives null and none gives
            // false.
            bool? allSelected = Files.All(f => f.IsSelected) ? true : Files.Any(f => f.IsSelected) ? (bool?)null : false;
            if (_allFilesSelected != allSelected)
            {
                // Sets the field rather than the property, because the property's setter would
                // rewrite every file's selection.
                _allFilesSelected = allSelected;
                NotifyPropChanged("AllFilesSelected");
            }
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion
    }
}
