/*
 * Shows the program's dialogs: question boxes that turn the pressed button into a bool or nullable
 * bool, file and folder pickers that return an empty string or empty array when the user backs
 * out, plain message boxes, and a modal summary window for inspected files. Each method blocks
 * until its dialog closes and returns what the user chose. The only state is ErrMsg, which raises
 * PropertyChanged when its text changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ConvertToEVRELIA270.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using Path = System.IO.Path;

namespace ConvertToEVRELIA270
{
    internal class InteractionStd : IInteraction
    {
        private string _errMsg = string.Empty;

        public InteractionStd()
        {
        }

        // ----- IInteraction Members

        public string ErrMsg
        {
            get { return _errMsg; }
            set
            {
                // The change notice fires only when the text differs under a case-sensitive
                // invariant-culture compare, so setting the same text twice raises one event.
                if (string.Compare(_errMsg, value, StringComparison.InvariantCulture) != 0)
                {
                    _errMsg = value;
                    NotifyPropChanged("ErrMsg");
                }
            }
        }

        /// <summary>
        /// Yes gives true and No gives false; any other result, such as Cancel, leaves null, which
        /// lets callers tell a cancel apart from a No.
        /// </summary>
        public bool? AskYesNoCancelQuestion(string msg, bool isWarning = false)
        {
            // isWarning changes only the icon; the buttons and caption stay the same.
            MessageBoxResult res = MessageBox.Show(msg, Global.AppName, MessageBoxButton.YesNoCancel,
                isWarning ? MessageBoxImage.Warning : MessageBoxImage.Question);

            bool? retVal = null;

            switch (res)
            {
                case MessageBoxResult.Yes:
                    retVal = true;
                    break;

                case MessageBoxResult.No:
                    retVal = false;
                    break;
            }


            return retVal;
        }

        public bool AskYesNoQuestion(string msg, bool isWarning = false)
        {
            MessageBoxResult res = MessageBox.Show(msg, Global.AppName, MessageBoxButton.YesNo,
                isWarning ? MessageBoxImage.Warning : MessageBoxImage.Question);

            // Starting at false means any result other than Yes, including one the switch does not
            // list, reads as No.
            var retVal = false;
            switch (res)
            {
                case MessageBoxResult.Yes:
                    retVal = true;
                    break;

                case MessageBoxResult.No:
                    retVal = false;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Returns the chosen paths, or an empty array (not null) when the dialog is cancelled.
        /// </summary>
        public string[] BrowseForExcelFiles(string caption)
        {
            string[] retVal = new string[] {};

            List<string> exts = new List<string>();
            exts.AddRange(Global.CExcelExtLinksEnabledPost2007);
            exts.AddRange(Global.CExcelExtLinksEnabledPre2007Ext);
            // Both extension lists are merged into one pattern that serves as both the label and
            // the filter; if the lists held .xlsx and .xls, this would give "Excel Files
            // (*.xlsx;*.xls)|*.xlsx;*.xls".
            var filters = string.Format("Excel Files ({0})|{0}", GetSemiColonDelimList(exts));
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = caption;
            dlg.Multiselect = true;
            dlg.Filter = filters;
            var res = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true counts as a confirmed
            // choice.
            if (res.HasValue && res.Value && dlg.FileNames != null)
            {
                retVal = dlg.FileNames;
            }
            return retVal;
        }

        /// <summary>
        /// Opens a save dialog seeded from the current log path and returns the chosen path, or an
        /// empty string if the user cancels.
        /// </summary>
        public string BrowseForLogFile(string currentLogFilePath)
        {
            string retVal = string.Empty;

            string fol = string.Empty;
            string fn = string.Empty;

            if (!string.IsNullOrWhiteSpace(currentLogFilePath))
            {
                // A path that the Path methods reject leaves the dialog at its default location
                // instead of failing.
                try
                {
                    fol = Path.GetDirectoryName(currentLogFilePath);
                    fn = Path.GetFileName(currentLogFilePath);
                }
                catch (Exception)
                {
                    // just don't look in a particular path
                }
            }

            List<string> exts = new List<string>() { ".log" };
            // Gives two filter entries, "Log files|*.log" and "All files|*.*", so the user can
            // also pick a name without the .log extension.
            var filters = string.Format("Log files|{0}|All files|*.*", GetSemiColonDelimList(exts));
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Select location for log file";
            dlg.Filter = filters;
            if (!string.IsNullOrWhiteSpace(fol))
            {
                dlg.InitialDirectory = fol;
                // The old file name is used only when its folder is known, so a bare name with no
                // folder is not preselected.
                if (!string.IsNullOrWhiteSpace(fn))
                {
                    dlg.FileName = fn;
                }
            }
            var res = dlg.ShowDialog();
            if (res.HasValue && res.Value && !string.IsNullOrWhiteSpace(dlg.FileName))
            {
                retVal = dlg.FileName;
            }
            return retVal;
        }

        /// <summary>
        /// Returns the chosen path, or an empty string when the dialog closes without OK; a default
        /// folder is preselected only if it exists on disk, and any error while checking it is
        /// ignored.
        /// </summary>
        public string BrowseForFolder(string caption, string defaultFolder)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = caption;
            dlg.ShowNewFolderButton = false;

            try
            {
                if (!string.IsNullOrWhiteSpace(defaultFolder))
                {
                    if (System.IO.Directory.Exists(defaultFolder))
                    {
                        dlg.SelectedPath = defaultFolder;
                    }
                }
            }
            catch (Exception)
            {
                // just swallow it - not important enough to tell the user
            }

            var res = dlg.ShowDialog();
            var retVal = string.Empty;
            if (res == DialogResult.OK)
            {
                retVal = dlg.SelectedPath;
            }

            return retVal;
        }

        public void ShowMsg(string msg, MessageBoxImage icon)
        {
            MessageBox.Show(msg, Global.AppName, MessageBoxButton.OK, icon);
        }

        /// <summary>
        /// The window is modal, so this returns only once the user closes the summary.
        /// </summary>
        public void ShowFileInspectSummaryWithErrors(IEnumerable<IExcelExternalLinkUpdater> colInspectedOK,
            IEnumerable<IExcelExternalLinkUpdater> colInspectedFail)
        {
            var vmResultSummary = new VMFileInspectResultSummary(colInspectedOK, colInspectedFail);
            FileInspectResultsSummary win = new FileInspectResultsSummary(vmResultSummary);
            win.ShowDialog();
        }

        // ----- Helper Methods

        private string GetSemiColonDelimList(List<string> lst, bool includeQuotes = false)
        {
            // Joins the entries as wildcards separated by semicolons: [".log"] gives "*.log" and
            // [".a", ".b"] gives "*.a;*.b"; with includeQuotes each wildcard is wrapped in double
            // quotes, and an empty list gives an empty string.
            StringBuilder retVal = new StringBuilder();
            foreach(var s in lst)
            {
                // The separator goes before every entry except the first, so there is no trailing
                // semicolon.
                if (retVal.Length > 0)
                {
                    retVal.Append(";");
                }
                if (includeQuotes) { retVal.Append("\""); }
                retVal.Append("*" + s);
                if (includeQuotes) { retVal.Append("\""); }
            }

            return retVal.ToString();
        }

        #region INotifyPropertyChanged implementation

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region INotifyPropertyChanged Implementation

        protected void NotifyPropChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        #endregion

    }
}
