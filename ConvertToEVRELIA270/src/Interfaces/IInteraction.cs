/*
 * Gathers the dialogs the program needs: browsing for Excel files, a log file or a folder, asking
 * questions, showing messages and summarising an inspection. It is internal, so only this assembly
 * can see it.
 */
using System;
using System.ComponentModel;

namespace ConvertToEVRELIA270.Interfaces
{
    interface IInteraction : INotifyPropertyChanged
    {
        string ErrMsg { get; }
        string[] BrowseForExcelFiles(string caption);

        string BrowseForLogFile(string curLogFilePath);

        string BrowseForFolder(string caption, string defaultFolder);

        /// <summary>
        /// Returns Nullable&lt;bool&gt;, which gives three outcomes: yes, no and cancel.
        /// </summary>
        Nullable<bool> AskYesNoCancelQuestion(string caption, bool isWarning = false);
        bool AskYesNoQuestion(string caption, bool isWarning = false);

        void ShowMsg(string msg, System.Windows.MessageBoxImage icon);
        /// <summary>
        /// Takes the files that passed inspection and the files that failed as two separate
        /// sequences.
        /// </summary>
        void ShowFileInspectSummaryWithErrors(
            System.Collections.Generic.IEnumerable<IExcelExternalLinkUpdater> colInspectedOK,
            System.Collections.Generic.IEnumerable<IExcelExternalLinkUpdater> colInspectedFail);
    }
}
