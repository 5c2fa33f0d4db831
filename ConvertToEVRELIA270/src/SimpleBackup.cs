/*
 * Copies a workbook into a backup folder and returns the copy's path, or an empty string with a
 * message in ErrMsg on any failure. BackupFolder and OverwriteBackupFiles are read on every call,
 * so changing them between calls changes where and how the next copy is made. Each property setter
 * raises PropertyChanged only when its value really changes.
 */
using System;
using System.IO;
using ConvertToEVRELIA270.Interfaces;

namespace ConvertToEVRELIA270
{
    /// <summary>
    /// Copies a workbook into BackupFolder before it is changed. Unless OverwriteBackupFiles is set,
    /// an earlier copy of the same name is kept and the new copy gets a numbered name.
    /// </summary>
    public class SimpleBackup : ISimpleBackup
    {
        private string _backupFolder = string.Empty;
        private string _errMsg = string.Empty;
        private bool _overwriteBackupFiles = false;
        private bool _isEnabled = true;

        #region ISimpleBackup Members

        public string BackupFolder
        {
            get { return _backupFolder; }
            set
            {
                // Compared without regard to case, so setting "C:\Backup" after "c:\backup" keeps
                // the old spelling and raises no event.
                if (string.Compare(_backupFolder, value, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    _backupFolder = value;
                    NotifyPropChanged("BackupFolder");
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

        public bool OverwriteBackupFiles
        {
            get { return _overwriteBackupFiles; }
            set
            {
                if (_overwriteBackupFiles != value)
                {
                    _overwriteBackupFiles = value;
                    NotifyPropChanged("OverwriteBackupFiles");
                }
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    NotifyPropChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Returns the path of the copy, for example "Backup\Book1.xlsx", or "Backup\Book1 (2).xlsx"
        /// when the first name is taken. On failure it returns an empty string and sets ErrMsg.
        /// </summary>
        public string BackupFile(string filename)
        {
            // Cleared first, so after a successful call ErrMsg never holds an earlier failure's
            // message.
            ErrMsg = string.Empty;
            try
            {
                // An empty BackupFolder ends in the catch below, because Directory.CreateDirectory
                // rejects an empty path.
                if (!Directory.Exists(BackupFolder))
                {
                    Directory.CreateDirectory(BackupFolder);
                }

                string backupName = Path.Combine(BackupFolder, Path.GetFileName(filename));
                // Each candidate is rebuilt from the source name, never from the last candidate.
                // With Book1.xlsx and Book1 (2).xlsx taken, i reaches 3 and gives Book1 (3).xlsx.
                // With overwriting on, the loop never runs and the plain name is reused.
                for (int i = 2; !OverwriteBackupFiles && File.Exists(backupName); i++)
                {
                    backupName = Path.Combine(BackupFolder, string.Format("{0} ({1}){2}",
                        Path.GetFileNameWithoutExtension(filename), i, Path.GetExtension(filename)));
                }

                // Without overwriting, a file that appears under the chosen name after the loop
                // checked it makes File.Copy throw, which the catch turns into ErrMsg.
                File.Copy(filename, backupName, OverwriteBackupFiles);
                return backupName;
            }
            catch (Exception ex)
            {
                ErrMsg = "Unable to back up [" + filename + "] to folder [" + BackupFolder + "]: " + ex.Message;
                return string.Empty;
            }
        }

        #endregion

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
