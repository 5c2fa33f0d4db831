/*
 * Describes a backup service that can be switched on or off. BackupFile takes a filename and
 * returns a string, and ErrMsg holds error text.
 */
using System.ComponentModel;


namespace ConvertToEVRELIA270.Interfaces
{
    public interface ISimpleBackup : INotifyPropertyChanged
    {
        string BackupFolder { get; set; }
        string BackupFile(string filename);
        string ErrMsg { get; }

        bool OverwriteBackupFiles { get; set; }


        bool IsEnabled { get; set; }
    }
}
