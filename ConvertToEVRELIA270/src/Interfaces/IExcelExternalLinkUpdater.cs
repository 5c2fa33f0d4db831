/*
 * Describes inspecting and updating one file. It exposes the file's state, result, error text and
 * original bytes, and raises events when its state or selection changes, so a bound view can
 * follow its progress.
 */
using System;
using System.ComponentModel;

namespace ConvertToEVRELIA270.Interfaces
{
    public interface IExcelExternalLinkUpdater : INotifyPropertyChanged
    {
        string Filename { get; }
        bool FileExists { get; }

        
        ExcelFileType FileType { get; }

        ISimpleLogger Logger { get; }

        ISimpleBackup Backup { get;  }

        ISysUtil SystemUtil { get; }

        bool EnableBackup { get; set; }

        /// <summary>
        /// Nullable, so it can hold a third value besides true and false.
        /// </summary>
        bool? UpgradedOK { get; }
        string ErrMsg { get; }
        int UpgradeFile();

        bool CancelAction();

        bool InspectFile();

        byte[] OrigFileBytes { get; }

        bool IsSelected { get; set; }
        event EventHandler<bool> IsSelectedChanged;

        FileUpdateState State { get; }
        event EventHandler StateChanged;

        bool IsBusy { get; }


        bool LastProcessingWasCancelled { get;}
    }
}
