/*
 * Describes an asynchronous file search under RootFolder, filtered by the extensions in Ext and
 * recursive when Recurse is set. Matches are gathered in an observable collection, and
 * SearchCompleted is raised when it ends.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace ConvertToEVRELIA270.Interfaces
{
    public interface IFileSearcher : INotifyPropertyChanged
    {
        string[] Ext { get; set; }
        string RootFolder { get; set; }
        bool Recurse { get; set; }
        string ErrMsg { get; }
        Task<bool> FindFilesNow(CancellationToken token);

        FileSearchState State { get; }

        ObservableCollection<string> ColFilesFound { get; }
        event EventHandler SearchCompleted;
    }
}
