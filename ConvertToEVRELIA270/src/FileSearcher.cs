using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ConvertToEVRELIA270.Interfaces;

namespace ConvertToEVRELIA270
{
    /// <summary>
    /// Not thread safe as a whole. The search runs on a pool thread and learns of cancellation only
    /// by polling State, which the token callback sets to PendingCancel.
    /// </summary>
    public class FileSearcher : IFileSearcher                   // SHOULD ONLY BE USED BY A SINGLE OBJECT - NOT THREAD SAFE
    {
        #region Member Variables

        private bool _recurse;
        private string[] _ext = new string[0];
        private string _errMsg = string.Empty;
        private string _rootFolder = string.Empty;
        private ObservableCollection<string> _colFilesFound = new ObservableCollection<string>();
        private FileSearchState _state;
        private object _lockState = new object();               // The lock use to make the State property thread-safe

        #endregion

        #region Construction

        public FileSearcher()
        {
        }

        #endregion

        #region IFileSearcher Members

        public string[] Ext
        {
            get { return _ext; }
            set
            {
                if (_ext != value)
                {
                    _ext = value;
                    NotifyPropChanged("Ext");
                }
            }
        }

        public string ErrMsg
        {
            get { return _errMsg; }
            private set
            {
                if (string.Compare(_errMsg, value, StringComparison.InvariantCulture) != 0)
                {
                    _errMsg = value;
                    NotifyPropChanged("ErrMsg");
                }
            }
        }

        public bool Recurse
        {
            get { return _recurse; }
            set
            {
                if (_recurse != value)
                {
                    _recurse = value;
                    NotifyPropChanged("Recurse");
                }
            }
        }

        public string RootFolder
        {
            get { return _rootFolder; }
            set
            {
                if (string.Compare(_rootFolder, value, StringComparison.InvariantCulture) != 0)
                {
                    _rootFolder = value;
                    NotifyPropChanged("RootFolder");
                }
            }
        }

        public ObservableCollection<string> ColFilesFound
        {
            get { return _colFilesFound; }
            set
            {
                if (_colFilesFound != value)
                {
                    _colFilesFound = value;
                    NotifyPropChanged("ColFilesFound");
                }
            }
        }

        public FileSearchState State
        {
            get { return _state; }
            private set
            {
                if (_state != value)
                {
                    lock (_lockState) { _state = value; }
                    NotifyPropChanged("State");
                    // SearchCompleted fires only on a change into one of the three Finished
                    // states. Because the setter ignores an equal value, setting
                    // FinishedSearchCancelled twice raises it once.
                    switch (State)
                    {
                        case FileSearchState.FinishedSearchCancelled:
                        case FileSearchState.FinishedSearchError:
                        case FileSearchState.FinishedSearchOK:
                            if (SearchCompleted != null)
                            {
                                SearchCompleted(this, new EventArgs());
                            }
                            break; 
                    }
                }
            }
        }

        public event EventHandler SearchCompleted;

        /// <summary>
        /// Finds the files matching the Ext properties within the RootFolder.
        /// </summary>
        /// <remarks>
        /// Search may be cancelled by cancelling the supplied token.
        /// If search is cancelled or an error occurs, false is returned and the State property is updated accordingly.
        /// </remarks>
        /// <param name="token">Used for cancelling a long running operation.</param>
        /// <returns>If search was cancelled or completed, returns false, otherwise true.</returns>
        public async Task<bool> FindFilesNow(CancellationToken token)
        {
            // Clear the results and error first so a rerun starts empty. NotStarted replaces any
            // Finished state left over from the previous run.
            ColFilesFound.Clear();
            ErrMsg = string.Empty;
            State = FileSearchState.NotStarted;

            // If cancel was already pending
            if (token.IsCancellationRequested)
            {
                // A token that is already cancelled still raises SearchCompleted through the
                // setter, and the disk is never touched.
                State = FileSearchState.FinishedSearchCancelled;
                return false;
            }

            // Define a callback to be run if search is cancelled
            var cancelRegistration = token.Register(() =>
            {
                State = FileSearchState.PendingCancel;
            });

            try
            {
                State = FileSearchState.BusySearching;
                // The token here only keeps the task from starting if it is already cancelled,
                // which surfaces as TaskCanceledException. Once running, cancellation is
                // cooperative through State.
                await Task.Run(() => GetFilesRecursable(RootFolder, ColFilesFound, Recurse), token);

                // Check search cancel status after
                if (State == FileSearchState.PendingCancel)
                {
                    State = FileSearchState.FinishedSearchCancelled;
                }

                if (State == FileSearchState.FinishedSearchCancelled)
                {
                    throw new OperationCanceledException();
                }
            }
            catch (Exception ex)
            {
                // Not necessarily an error (could be final result of cancelling search)
                if (ex is TaskCanceledException || ex is OperationCanceledException)
                {
                    State = FileSearchState.FinishedSearchCancelled;
                }
                else
                {
                    // GetFilesRecursable catches its own exceptions, so this is reached only by an
                    // exception escaping the worker or the await.
                    State = FileSearchState.FinishedSearchError;
                }
            }

            // The callback is dropped once the search is over, so a later cancel of the same token
            // does not touch this run's result.
            cancelRegistration.Dispose();

            // Covers a cancel that arrives after the check inside the try.
            if (State == FileSearchState.PendingCancel)
            {
                State = FileSearchState.FinishedSearchCancelled;
            }

            // Only a run still in BusySearching counts as OK. A folder that failed to enumerate
            // sets ErrMsg but leaves this state, so a search can end OK with ErrMsg set.
            if (State == FileSearchState.BusySearching)
            {
                State = FileSearchState.FinishedSearchOK;
            }

            // True only for FinishedSearchOK; false for cancel or error.
            return State == FileSearchState.FinishedSearchOK;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Depth-first walk that adds matching full paths to lstFiles. Folders that are missing or
        /// cannot be opened are skipped silently.
        /// </summary>
        private void GetFilesRecursable(string fol, ObservableCollection<string> lstFiles, bool recurse)
        {
            // If state is in pending cancel or a cancel request was made while recursing, immediately return
            if (State == FileSearchState.PendingCancel || State == FileSearchState.FinishedSearchError)
            {
                return;
            }

            // If we don't what's happening in the folder, just give up on it
            if (!Directory.Exists(fol))
            {
                return;
            }

            DirectoryInfo di = null;
            try
            {
                di = new DirectoryInfo(fol);
            }
            catch (Exception)
            {
                return;
            }

            try
            {
                // If state is in pending cancel or a cancel request was made while recursing, immediately return
                if (State == FileSearchState.PendingCancel) { return; }

                foreach (FileInfo file in di.EnumerateFiles())
                {
                    // If state is in pending cancel or a cancel request was made while recursing, immediately return
                    if (State == FileSearchState.PendingCancel) { return; }

                    var curExt = file.Extension;
                    // The comparison ignores case, and Ext entries need the leading dot that
                    // FileInfo.Extension keeps. For example "a.XLSX" has Extension ".XLSX", which
                    // matches ".xlsx". A file with no extension never matches, even against an
                    // empty entry, because of the whitespace test.
                    var ext = Ext.FirstOrDefault(s => string.Compare(curExt, s, StringComparison.InvariantCultureIgnoreCase) == 0);
                    if (!string.IsNullOrWhiteSpace(ext))
                    {
                        lstFiles.Add(file.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the latest folder error is kept. This folder's subfolders are skipped, but
                // sibling folders are still searched.
                ErrMsg = "Error while searching for files: " + ex.Message + ".";
                return;
            }

            // If no need to recurse
            if (!recurse) { return; }

            // If state is in pending cancel or a cancel request was made while recursing, immediately return
            if (State == FileSearchState.PendingCancel) { return; }

            try
            {
                // Enumeration is lazy, so a failure partway through drops the remaining subfolders
                // of this folder only.
                var dirs = di.EnumerateDirectories();

                // If state is in pending cancel or a cancel request was made while recursing, immediately return
                if (State == FileSearchState.PendingCancel) { return; }

                foreach (var dir in dirs)
                {

                    // If state is in pending cancel or a cancel request was made while recursing, immediately return
                    if (State == FileSearchState.PendingCancel || State == FileSearchState.FinishedSearchError) { return; }

                    GetFilesRecursable(dir.FullName, lstFiles, recurse);
                }
            }
            catch (Exception)
            {
                return;     // Failed to open folder - just give up
            }
        }

        #endregion

        // Standard INotifyPropertyChanged implementation
        #region INotifyPropertyChanged implementation

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }


        #endregion

    }
}
