using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Packaging;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using ConvertToEVRELIA270.Interfaces;
using System.Text;

namespace ConvertToEVRELIA270
{
    /// <summary>
    /// Tracks one workbook through inspection and update. State drives IsBusy and cancellation, and
    /// every public property raises PropertyChanged so a view can bind to it.
    /// </summary>
    public class ExcelExternalLinkUpdater : IExcelExternalLinkUpdater, INotifyPropertyChanged
    {
        /// <summary>
        /// Captures the Target attribute of a Relationship element whose value ends in the add-in
        /// file name, with or without a trailing "m". Only the first match in a part is used when
        /// deciding whether the part needs updating.
        /// </summary>
        readonly string CExtLinkRegexPatternToFindFull = @"<Relationship[^>]*Target=""([^""]*Data_Curve_Fit_Creator.xla[m]?)""";
        string _filename = string.Empty;
        string _errMsg = string.Empty;
        bool? _upgradedOK = null;
        bool _isSelected = true;
        string _extAbsPathRoot = string.Empty;

        ISimpleLogger _logger;
        ISimpleBackup _backup;
        FileUpdateState _state;
        bool _lastProcessingWasCancelled = false;
        ISysUtil _systemUtil;

        public ExcelExternalLinkUpdater(string filename, ISimpleLogger logger, ISimpleBackup backup, ISysUtil sysUtil)
        {
            Filename = filename;
            Logger = logger;
            Backup = backup;
            SystemUtil = sysUtil;
        }

        #region Public interface

        /// <summary>
        /// Name of file to upgrade
        /// </summary>
        public string Filename
        {
            get { return _filename; }
            private set
            {
                // The comparison ignores case, so a change of case alone does not update the name.
                // A real change clears the old ErrMsg and also notifies FileType, which is derived
                // from the extension.
                if ( String.Compare(_filename, value, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    _filename = value;
                    ErrMsg = String.Empty;
                    NotifyPropChanged("Filename");
                    NotifyPropChanged("FileType");
                }
            }
        }

        /// <summary>
        /// True if file exists, false otherwise (if doesn't exist, sets error message)
        /// </summary>
        public bool FileExists
        {
            get
            {
                bool bRetVal = false;
                if(!String.IsNullOrWhiteSpace(Filename) )
                {
                    try
                    {
                        bRetVal = File.Exists(Filename);
                    }
                    catch {}
                }

                // Also reached for a blank name or when File.Exists throws.
                if (!bRetVal)
                {
                    ErrMsg = Global.GetString("SpecifiedFileNotFound");
                }

                return bRetVal;
            }
        }

        /// <summary>
        /// Excel file type
        /// </summary>
        public ExcelFileType FileType { get { return GetFileType(); } }

        /// <summary>
        /// True if upgrade went OK, false if not (but only if inspection skipped or finished), otherwise null
        /// </summary>
        public bool? UpgradedOK
        {
            get { return _upgradedOK; }
            private set
            {
                if (_upgradedOK != value)
                {
                    _upgradedOK = value;
                    NotifyPropChanged("UpgradedOK");
                }
            }
        }

        /// <summary>
        /// Error messgage (only valid if upgrade attempted or null)
        /// </summary>
        public string ErrMsg
        {
            get { return _errMsg; }
            set
            {
                if ( String.Compare(_errMsg, value, StringComparison.InvariantCulture) != 0)
                {
                    _errMsg = value;
                    NotifyPropChanged("ErrMsg");
                }
            }
        }

        /// <summary>
        /// Logger object
        /// </summary>
        public ISimpleLogger Logger
        {
            get { return _logger; }
            set
            {
                if (object.ReferenceEquals(_logger, value) == false )
                {
                    _logger = value;
                    NotifyPropChanged("Logger");
                }
            }
        }

        /// <summary>
        /// Backup object
        /// </summary>
        public ISimpleBackup Backup
        {
            get { return _backup; }
            set
            {
                if (object.ReferenceEquals(_backup, value) == false)
                {
                    _backup = value;
                    NotifyPropChanged("Backup");
                }
            }
        }

        /// <summary>
        /// System info object
        /// </summary>
        public ISysUtil SystemUtil
        {
            get { return _systemUtil; }
            set
            {
                if (object.ReferenceEquals(_systemUtil, value) == false)
                {
                    _systemUtil = value;
                }
            }
        }

        /// <summary>
        /// True if to backup file before upgrade, false if not to backup
        /// </summary>
        public bool EnableBackup
        {
            // Reads as false when there is no Backup object. Setting it without one does nothing.
            get { return Backup == null ? false : Backup.IsEnabled; }
            set
            {
                if (Backup != null)
                {
                    Backup.IsEnabled = value;
                    // Raised on every set while Backup exists, even if the value is unchanged.
                    NotifyPropChanged("EnableBackup");
                }
            }
        }

        /// <summary>
        /// True if selected, false otherwise
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropChanged("IsSelected");
                    // Raised after PropertyChanged and carries the new value.
                    IsSelectedChanged?.Invoke(this, _isSelected);                 
                }
            }
        }

        /// <summary>
        /// True if last attempt at processing was cancelled
        /// </summary>
        public bool LastProcessingWasCancelled
        {
            get { return _lastProcessingWasCancelled; }
            set
            {
                if (_lastProcessingWasCancelled != value)
                {
                    _lastProcessingWasCancelled = value;
                    NotifyPropChanged("LastProcessingWasCancelled");
                }
            }
        }

        /// <summary>
        /// True if object busy right now, false otherwise
        /// </summary>
        public bool IsBusy { get { return ((State == FileUpdateState.UpdatingNow) ||
                                          (State == FileUpdateState.InspectingNow) ||
                                          (State == FileUpdateState.InspectCancelPending) ||
                                          (State == FileUpdateState.UpdatingCancelPending) ); } }

        /// <summary>
        /// Current state of object
        /// </summary>
        public FileUpdateState State {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    // Logger must be set before any state change, since it is used here without a
                    // check.
                    Logger.LogDebug(string.Format("State of [{0}] changed from {1} to {2}", this.Filename, _state, value));
                    _state = value;
                    NotifyPropChanged("State");
                    NotifyPropChanged("IsBusy");

                    if(value == FileUpdateState.BinaryFileTypeNotSupported)
                    {
                        ErrMsg = Global.GetString("FileFormatTooOldForAutoUpdate");
                    }

                    // Raised after PropertyChanged for State and IsBusy.
                    StateChanged?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Original exce file as byte array (used to restore original file in case of cancellation
        /// </summary>
        public byte[] OrigFileBytes { get; private set; }

        /// <summary>
        /// String containing original path to Excel file (extracted for backup purposes and can be ignored by others)
        /// </summary>
        public string ExtAbsPathRoot {
            get { return _extAbsPathRoot; }
            set
            {
                if (String.Compare(_extAbsPathRoot, value, StringComparison.InvariantCulture) != 0)
                {
                    _extAbsPathRoot = value;
                    NotifyPropChanged("ExtAbsPathRoot");
                    // NOTE: Purposefully NOT calling IsSelectedChanged event because only group wide ExtAbsPathRoot is used
                }
            }
        }

        /// <summary>
        /// Upgrade this Excel file.  Return num links upgraded (if all OK), -2 if file type not a valid binary type for action, -3 if other error
        /// </summary>
        /// <returns>Number of links in upgraded file</returns>
        public int UpgradeFile()
        {
            return InspectAndOrUpgradeFile(false);
        }

        /// <summary>
        /// Inspect this Excel file.  Return total number of external links if inspectge OK, or -1 if error
        /// </summary>
        /// <returns>True if inspection OK, false otherwise</returns>
        public bool InspectFile()
        {
            // The result is true for any count of zero or more, which includes a cancelled
            // inspection (0).
            return (InspectAndOrUpgradeFile(true) >= 0);
        }

        /// <summary>
        /// Cancel an upgrade or inspection process
        /// </summary>
        /// <returns>True if cancellation successfully submitted, false if object not in proper state to be cancelled</returns>
        public bool CancelAction()
        {
            // A cancel is only accepted while inspecting or updating. A second call while a cancel
            // is pending returns false.
            Logger.LogDebug("Entered Cancel function for Excel file [" + Filename + "]");
            bool bRetVal = false;

            switch(State)
            {
                case FileUpdateState.InspectingNow:
                    {
                        State = FileUpdateState.InspectCancelPending;
                        bRetVal = true;
                        Logger.LogInfo("Set to pending cancel of inspection of file [" + Filename + "].");
                    }
                    break;
                case FileUpdateState.UpdatingNow:
                    {
                        State = FileUpdateState.UpdatingCancelPending;
                        bRetVal = true;
                        Logger.LogInfo("Set to pending cancel of update of file [" + Filename + "].");
                    }
                    break;
                default:
                    {
                        Logger.LogDebug("Attempt to cancel operation on file [" + Filename + "] failed because state was [" + Enum.GetName(typeof(FileUpdateState), State) + "].");
                        bRetVal = false;
                    }
                    break;
            }

            return bRetVal;
        }

        public event EventHandler<bool> IsSelectedChanged;
        public event EventHandler StateChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private and Protected functions and helper code

        /// <summary>
        /// The extension, with its leading dot and lowered, is looked up in the Global lists. No
        /// match, a blank name or an exception gives NotSet, not UnknownFileType.
        /// </summary>
        private ExcelFileType GetFileType()
        {
            Dictionary<ExcelFileType, string[]> FileMap = new Dictionary<ExcelFileType, string[]>();
            FileMap[ExcelFileType.ExcelLinksNotSupported] = Global.CExcelExtLinksNotEnabledExt;
            FileMap[ExcelFileType.ExcelLinksSupportedPre2007] = Global.CExcelExtLinksEnabledPre2007Ext;
            FileMap[ExcelFileType.ExcelLinksSupported2007] = Global.CExcelExtLinksEnabledPost2007;

            ExcelFileType eRetVal = ExcelFileType.NotSet;
            if (!String.IsNullOrWhiteSpace(Filename))
            {
                try
                {
                    string ext = System.IO.Path.GetExtension(Filename);
                    foreach (KeyValuePair<ExcelFileType, string[]> entry in FileMap)
                    {
                        // The first list containing the extension decides the type.
                        if( entry.Value.Contains(ext.ToLower() ) )
                        {
                            eRetVal = entry.Key;
                            break;
                        }
                    }
                }
                catch { }
            }

            return eRetVal;
        }

        /// <summary>
        /// Returns an empty string if the part cannot be read. Callers then treat the part as
        /// having no add-in link.
        /// </summary>
        private string GetPackagePartText(PackagePart part)
        {
            string sRetVal = "";
            try
            {
                using (Stream ms = part.GetStream(FileMode.Open, FileAccess.Read))
                {
                    using (var objMemCpy = new MemoryStream())
                    {
                        ms.CopyTo(objMemCpy);
                        sRetVal = System.Text.Encoding.UTF8.GetString(objMemCpy.ToArray());
                    }
                }
            }
            catch { }

            return sRetVal;
        }

        private bool CancelPending()
        {
            return (State == FileUpdateState.InspectCancelPending || State == FileUpdateState.UpdatingCancelPending);
        }

        /// <summary>
        /// Maps a pending cancel to its final state. A cancelled inspection ends as
        /// InspectCancelled. A cancelled update goes back to InspectedOKUpdatesNeeded, because the
        /// file is left as it was when inspected and can be updated again. Any other state is left
        /// unchanged.
        /// </summary>
        private void SetStateToCancelled()
        {
            switch (State)
            {
                case FileUpdateState.InspectCancelPending:
                    {
                        State = FileUpdateState.InspectCancelled;
                        LastProcessingWasCancelled = true;
                    }
                    break;

                case FileUpdateState.UpdatingCancelPending:
                    {
                        // The update had not finished, so the file goes back to the inspected
                        // state rather than a failed one.
                        State = FileUpdateState.InspectedOKUpdatesNeeded;
                        LastProcessingWasCancelled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Go through Excel file, upgrading external links that reference a specific add-in to new format
        /// </summary>
        /// <returns>Count of external links upgraded, -1 if file not found, -2 if invalid type so cannot be upgraded</returns>
        private int InspectAndOrUpgradeFile(bool inspectOnly)
        {
            // Set first so IsBusy is true and CancelAction accepts a cancel for the rest of the
            // run.
            State = (inspectOnly) ? FileUpdateState.InspectingNow : FileUpdateState.UpdatingNow;

            string sAction = inspectOnly ?  "Inspect" : "Upgrade";
            Logger.LogDebug(string.Format("Entered inspect/upgrade function for file [{0}].  Set to inspect only? ->{1}", Filename, inspectOnly));
            LastProcessingWasCancelled = false;

            Logger.LogDebug(@"File type is " + Enum.GetName(typeof(ExcelFileType), FileType) + ".");
            // The FileExists getter also sets ErrMsg when the file is missing.
            if (FileExists == false)
            {
                Logger.LogError("File not found [" + Filename + "], so now exiting.");
                State = (inspectOnly) ? FileUpdateState.InspectFailed : FileUpdateState.FinishedUpdateFailed;
                return -1;
            }

            if (FileType == ExcelFileType.UnknownFileType || FileType == ExcelFileType.NotSet || FileType == ExcelFileType.ExcelLinksNotSupported || FileType == ExcelFileType.ExcelLinksSupportedPre2007)
            {
                Logger.LogWarning("Cannot upgrade file because it is not a supported upgradeable type.");
                // The State setter fills ErrMsg for this state.
                State = FileUpdateState.BinaryFileTypeNotSupported;
                return -2;
            }

            // Checked before any package is opened, because the install directory is needed both
            // for comparing and for the new Target.
            string sAddInDir = SystemUtil.GetEVRELIAInstallDir();
            if (String.IsNullOrWhiteSpace(sAddInDir))
            {
                string sErrMsg1 = string.Empty;
                if( string.IsNullOrWhiteSpace(SystemUtil.ErrMsg) )
                {
                    sErrMsg1 = "Could not update workbook because Data Curve Fit Creator Add-in not found on system";
                }
                else
                {
                    sErrMsg1 = "Could not update workbook because error occurred while finding the Data Curve Fit Creator Add-in install directory [" + SystemUtil.ErrMsg + "]";
                }

                ErrMsg = sErrMsg1;
                Logger.LogError(sErrMsg1);
                State = (inspectOnly) ? FileUpdateState.InspectFailed : FileUpdateState.FinishedUpdateFailed;
                return -199;
            }

            Dictionary<Uri, PackagePart> htParts = new Dictionary<Uri, PackagePart>();
            Dictionary<Uri, PackagePart> htExtParts = new Dictionary<Uri, PackagePart>();
            Dictionary<Uri, string> htExtUpgradableParts = new Dictionary<Uri, string>();
            Regex reExtLnkPat = new Regex(CExtLinkRegexPatternToFindFull);

            try
            {
                Logger.LogDebug("About to open package for reading...");
                using (Package upgradePackage = Package.Open(Filename, FileMode.Open, FileAccess.Read))
                {
                    // CancelAction can move State to a pending value between steps, so it is
                    // checked before each stage. Returning from inside the using block closes the
                    // read-only package. Nothing has been written yet, so no restore is needed.
                    if (CancelPending())
                    {
                        SetStateToCancelled();
                        Logger.LogWarning("Action [" + sAction + "] cancelled on file [" + Filename + "].");
                        return 0;
                    }

                    PackagePartCollection pkgCol = upgradePackage.GetParts();
                    int iTotCnt = pkgCol.Count(p => true);                 // CA1829 Use Count property instead of Enumerable.Count
                    Logger.LogDebug(string.Format("{0} parts in package.  Each to now be checked...", iTotCnt));
                    int iCurrCnt = 0;
                    foreach (var part in upgradePackage.GetParts())
                    {
                        if (CancelPending())
                        {
                            SetStateToCancelled();
                            Logger.LogWarning("Action [" + sAction + "] cancelled on file [" + Filename + "].");
                            return 0;
                        }

                        string sUri = part.Uri.ToString();
                        iCurrCnt++;

                        bool bIsExtLink = false;
                        // The URI is checked case-insensitively for "/externallinks", so both
                        // "/xl/externalLinks/externalLink1.xml" and its "_rels" relationship part
                        // are collected. Only these parts, and workbook.xml for its saved absPath,
                        // are examined further.
                        if (sUri.ToLower().Contains("/externallinks") )
                        {
                            bIsExtLink = true;
                            htExtParts[part.Uri] = part;
                        }
                        else if (sUri.EndsWith("workbook.xml", StringComparison.InvariantCultureIgnoreCase))
                        {
                            htExtParts[part.Uri] = part;
                        }

                        if (CancelPending())
                        {
                            SetStateToCancelled();
                            Logger.LogWarning("Action [" + sAction + "] cancelled on file [" + Filename + "].");
                            return 0;
                        }

                        Logger.LogDebug(string.Format("Part {0}/{1} [{2}]  ", iCurrCnt, iTotCnt, sUri) + ((bIsExtLink) ? "IS" : "Is NOT") + " external link");
                        htParts[part.Uri] = part;
                    }

                    if (CancelPending())
                    {
                        SetStateToCancelled();
                        Logger.LogWarning("Action [" + sAction + "] cancelled on file [" + Filename + "].");
                        return 0;
                    }

                    Logger.LogInfo(string.Format("{0} External link parts found.", htExtParts.Count));
                    foreach (var extPart in htExtParts)
                    {
                        if (CancelPending())
                        {
                            SetStateToCancelled();
                            Logger.LogWarning("Action [" + sAction + "] cancelled on file [" + Filename + "].");
                            return 0;
                        }

                        string sInvalidMsg = string.Empty;
                        if (extPart.Value == null)
                        {
                            sInvalidMsg = "Current package part is null.";
                        }
                        else if (!String.IsNullOrWhiteSpace(extPart.Value.Uri.OriginalString) && extPart.Value.Uri.OriginalString.EndsWith(".bin", true, System.Globalization.CultureInfo.InvariantCulture))
                        {
                            sInvalidMsg = "Current PackagePart part is a binary package, so would not contain external link data.";
                        }
                        else if( extPart.Value.Uri.OriginalString.EndsWith("workbook.xml", StringComparison.InvariantCultureIgnoreCase) )
                        {
                            Logger.LogVerbose("Currently found workbook.xml package part.  Will now check it for absolute path of saved workbook.");
                            var reFullPath = new Regex(@"<\S*AlternateContent[\s\S]*absPath[\s\S]*url=""([^""]*)""");

                            try
                            {
                                string sXml = GetPackagePartText(extPart.Value);
                                if(!string.IsNullOrWhiteSpace(sXml) )
                                {
                                    Match reExtFullPathMatch = reFullPath.Match(sXml);
                                    if (reExtFullPathMatch.Success &&
                                        reExtFullPathMatch != null &&
                                        reExtFullPathMatch.Groups != null &&
                                        reExtFullPathMatch.Groups.Count > 1
                                        )
                                    {
                                        ExtAbsPathRoot = reExtFullPathMatch.Groups[1].Value;
                                        Logger.LogVerbose("Found original folder location of workbook [" + ExtAbsPathRoot + "]");
                                        // NOTE: Did NOT assign to htExtParts list since we don't need to change the reference to the Excel file although updating just to capture original path in preparation for restore later
                                    }
                                }
                            }
                            catch(Exception)
                            {
                                // Ignore error and don't need to do anything
                            }
                        }

                        string sMsg = string.Empty;
                        if (String.IsNullOrWhiteSpace(sInvalidMsg))
                        {
                            string sPartText = GetPackagePartText(extPart.Value);

                            // Match a link like this:
                            // <Relationship Id="rId19" Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink" Target="C:\AddIns\Data_Curve_Fit_Creator.xla" TargetMode="External" />
                            if (reExtLnkPat.Match(sPartText).Success)
                            {
                                Match reExtMatch = reExtLnkPat.Match(sPartText);

                                sMsg = string.Empty;
                                if (reExtMatch != null && reExtMatch.Groups != null && reExtMatch.Groups.Count > 1)
                                {
                                    sMsg = reExtMatch.Groups[1].Value;
                                    // A link that already points at the local install is excluded,
                                    // so it is not counted as needing an update.
                                    if (IsMatchingTargetPath(sMsg, sAddInDir))
                                    {
                                        Logger.LogVerbose("Package link in file matches currently installed add-in, so nothing to repair. [" + sMsg + "][" + sAddInDir + "]");
                                        sInvalidMsg = "Package link in file matches add-in location on system";
                                    }
                                    else
                                    {
                                        Logger.LogVerbose("Package link in file does NOT match currently installed add-in, so needs to be updated. [" + sMsg + "][" + sAddInDir + "]");
                                    }
                                }
                                else
                                {
                                    // Unreachable in practice once the match above succeeded, but
                                    // it keeps the part excluded if no group was captured.
                                    sInvalidMsg = "Package part does not contain relevant links";
                                }
                            }
                            else
                            {
                                sInvalidMsg = "This Excel file did not conain Data Curve Fit Creator links.";
                            }
                        }

                        if (!String.IsNullOrWhiteSpace(sInvalidMsg))
                        {
                            Logger.LogVerbose("Excluding PackagePart from external link check: " + sInvalidMsg);
                        }
                        else
                        {
                            // The part text is read again here, and this copy is what gets stored
                            // and later rewritten.
                            string sPartText = GetPackagePartText(extPart.Value);
                            if (reExtLnkPat.Match(sPartText).Success)
                            {
                                Logger.LogVerbose(string.Format("External link part [{0}] needs to be updated...", extPart.Key));
                                htExtUpgradableParts[extPart.Key] = sPartText;
                            }
                        }
                    }

                    // With nothing to change, the file is never backed up or opened for writing.
                    // An update call still ends as FinishedUpdatedOK with 0 returned.
                    if (htExtUpgradableParts.Count == 0)
                    {
                        Logger.LogInfo("No external links needing replacement were found.  No updated needed for this file (" + Filename + ").");

                        State = (inspectOnly) ? FileUpdateState.InspectedOKNoUpdateNeeded : FileUpdateState.FinishedUpdatedOK;

                        return 0;
                    }

                    Logger.LogInfo(string.Format("External links ({0}) needing replacement were found.  This file needs to be updated ({1}).", htExtUpgradableParts.Count, Filename) );
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the package ends here with -3. The package has already
                // been closed by the using block.
                ErrMsg = Global.GetString("ProblemReadingExcelFile") + "[" + Filename + "][" + ex.Message + "]";
                State = (inspectOnly) ? FileUpdateState.InspectFailed : FileUpdateState.FinishedUpdateFailed;
                return -3;
            }

            if (CancelPending())
            {
                SetStateToCancelled();
                Logger.LogWarning("Action [" + sAction + "] cancelled on file [" + Filename + "].");
                return 0;
            }

            // Inspection stops here and returns the count of parts needing change, without
            // touching the file.
            if (inspectOnly)
            {
                State = FileUpdateState.InspectedOKUpdatesNeeded;
                return htExtUpgradableParts.Count;
            }

            string sNewInternalPath = sAddInDir;
            string sNewFullTarget = "file:///" + sNewInternalPath;

            try
            {
                // The whole file is held in memory before anything is written, so both the error
                // path and the cancel path can write it back byte for byte. Every exit after this
                // point resets it to an empty array.
                OrigFileBytes = System.IO.File.ReadAllBytes(Filename);
            }
            catch (Exception ex)
            {
                ErrMsg = Global.GetString("ProblemReadingExcelFileForByteBackup") + "[" + ex.Message + "]";
                State = FileUpdateState.FinishedUpdateFailed;
                OrigFileBytes = new byte[0];
                return -4;
            }

            // A failed backup returns -10 before the package is opened for writing, so the
            // workbook is still unchanged.
            if (EnableBackup == false)
            {
                Logger.LogVerbose("Not backing up file because the backup option is not selected.");
            }
            else
            {
                Logger.LogDebug("File needs to be backed up.  Will now call BackupFile(...) function...");
                string sBackupNewPathName = Backup.BackupFile(Filename);
                Logger.LogDebug("Returned from BackupFile function.  Result was -->" + sBackupNewPathName);
                if (string.IsNullOrWhiteSpace(sBackupNewPathName))
                {
                    ErrMsg = Backup.ErrMsg;
                    Logger.LogError(Backup.ErrMsg);
                    State = (inspectOnly) ? FileUpdateState.InspectFailed : FileUpdateState.FinishedUpdateFailed;
                    OrigFileBytes = new byte[0];
                    return -10;
                }

                Logger.LogInfo("File backed up before upgrade to [" + sBackupNewPathName + "].");
            }

            if (htExtUpgradableParts.Count > 0)
            {
                try
                {
                    Logger.LogDebug("About to open package for writing...");
                    // Opened for read/write only after the backup has succeeded. Each part in the
                    // list is deleted and recreated with the rewritten text.
                    using (Package upgradePackage = Package.Open(Filename, FileMode.Open, FileAccess.ReadWrite))
                    {
                        foreach (var updatePart in htExtUpgradableParts)
                        {
                            if (CancelPending())
                            {
                                // NOTE: Leave the loop so the package is closed before the original file is restored below
                                break;
                            }

                            // Copy ContentType from original Part
                            string sContentType = upgradePackage.GetPart(updatePart.Key).ContentType;

                            Logger.LogVerbose(string.Format("Removing workbook part named [{0}]...", updatePart.Key));
                            upgradePackage.DeletePart(updatePart.Key);
                            upgradePackage.Flush();

                            // Modift the path to the add-in (did it this way in case there is other text in URI)
                            string sUpdateWorkbookPart = updatePart.Value;     // NOTE: RegEx search below gives us a way to make sure we only do replace on the match !reExtLnkPat we did above)
                            MatchCollection reExtMatchs = reExtLnkPat.Matches(updatePart.Value);
                            // Every add-in link match found in the stored part text is replaced.
                            foreach (Match reExtMatch in reExtMatchs)
                            {
                                // Do replacement just in the URL in the workbook part so we don't accidentally replace any other text
                                string sRelReplace = reExtMatch.Value;
                                string TargetMatch = reExtMatch.Groups[1].Value;
                                string sLinkReplace = sRelReplace.Replace(TargetMatch, sNewFullTarget);

                                sUpdateWorkbookPart = sUpdateWorkbookPart.Replace(sRelReplace, sLinkReplace);
                            }

                            Logger.LogVerbose(string.Format("Now creating new workbook part (with upgraded links) named [{0}]...", updatePart.Key));
                            PackagePart newPart = upgradePackage.CreatePart(updatePart.Key, sContentType);
                            // The rewritten text is encoded as UTF-8, the same encoding
                            // GetPackagePartText used to decode it.
                            using (MemoryStream memStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(sUpdateWorkbookPart), false))
                            {
                                using (Stream streamPart = newPart.GetStream())
                                {
                                    memStream.CopyTo(streamPart);
                                }

                                upgradePackage.Flush();
                            }

                            Logger.LogInfo(string.Format("Successfully completed upgrading workbook part named [{0}]...", updatePart.Key));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while rewriting restores the original bytes, so a partly
                    // rewritten package is not left behind. The return value is -4, the same as a
                    // failed byte read.
                    ErrMsg = Global.GetString("ProblemReadingExcelFile") + "[" + ex.Message + "]";
                    Logger.LogError("Error occured (" + ex.Message + ").  Upgrade failed.");
                    State = FileUpdateState.FinishedUpdateFailed;

                    // NOTE: Restore the original file so we don't leave Excel xlsx as an invalid XML file (Stage 4 / Final Stage)
                    try
                    {
                        File.WriteAllBytes(Filename, OrigFileBytes);
                        Logger.LogVerbose(Global.GetString("RestoredExcelFileToOriginalStage") + ".");
                    }
                    catch(Exception ex2)
                    {
                        Logger.LogError(Global.GetString("FailedToRestoreFileToOriginalState") + ": (" + ex2.Message + ").");
                    }

                    OrigFileBytes = new byte[0];
                    return -4;
                }
            }

            // A cancel seen during or after the write loop means parts may already be rewritten.
            // The whole original file is written back, and 0 is returned as for any cancel.
            if (CancelPending())
            {
                SetStateToCancelled();
                Logger.LogWarning("Action [" + sAction + "] cancelled on file [" + Filename + "].");

                try
                {
                    // NOTE: Restore the original file so we don't leave Excel xlsx as an invalid XML file (Stage 5 / Final Stage)
                    File.WriteAllBytes(Filename, OrigFileBytes);
                    Logger.LogVerbose(Global.GetString("RestoredExcelFileToOriginalStage") + ".");
                }
                catch (Exception ex)
                {
                    Logger.LogError(Global.GetString("FailedToRestoreFileToOriginalState") + ": (" + ex.Message + ").");
                }

                OrigFileBytes = new byte[0];
                return 0;
            }

            int iRetAmt = htExtUpgradableParts.Count;
            Logger.LogInfo(string.Format("Completed upgrade of [{0}].  Total number of upgraded parts: {1}.", Filename, iRetAmt));
            State = FileUpdateState.FinishedUpdatedOK;
            OrigFileBytes = new byte[0];
            return iRetAmt;
        }

        /// <summary>
        /// Compare PackagePart path from Excel file to PathFromReg path we got from registry to see if they are equal
        /// </summary>
        /// <param name="pkgPartExtLinkTargetPath">Target path within an external link package part that we found within the Excel file</param>
        /// <param name="localPathFromReg">Target path that exists in the registry that we got from an already-installed add-in</param>
        /// <returns>True if the paths are the same and we should not replace the package path with the path from the registry</returns>
        private bool IsMatchingTargetPath(string pkgPartExtLinkTargetPath, string localPathFromReg)
        {
            Logger.LogVerbose("IsMatchingTargetPath to compare path from workbook to path from add-in on this machine: [" + pkgPartExtLinkTargetPath + "][" + localPathFromReg + "].");

            if( String.IsNullOrWhiteSpace(pkgPartExtLinkTargetPath) || String.IsNullOrWhiteSpace(localPathFromReg))
            {
                // If can't do a valid compare, say paths do not match
                Logger.LogVerbose("IsMatchingTargetPath returns false because one arg is empty.");
                return false;
            }

            // Remove "file:///" so we have just the path part (if not there, then replace function does nothing and returns the string unchanged)
            string sFileHeader = "file:///";
            string sTrimmedPath = pkgPartExtLinkTargetPath.Replace(sFileHeader, "");
            Logger.LogDebug("IsMatchingTargetPath.  Prep path from workbook.  (1) Remove any '" + sFileHeader + "'.  Before/After result = [" + pkgPartExtLinkTargetPath + "][" + sTrimmedPath + "].");

            // Replace any % with real equiv. characters to make an accurate compare to ensure that the fully expanded and unexpanded file names are the same
            string sPctTrimmed = string.Empty;
            if (sTrimmedPath.Contains("%") )
            {
                // Only unescaped when a '%' is present. Example:
                // "C:/Add%20Ins/Data_Curve_Fit_Creator.xlam" becomes "C:/Add
                // Ins/Data_Curve_Fit_Creator.xlam".
                sPctTrimmed = Uri.UnescapeDataString(sTrimmedPath);
            }
            else
            {
                sPctTrimmed = sTrimmedPath;
            }
            Logger.LogDebug("IsMatchingTargetPath.  Prep path from workbook.  (2) Remove any '%'.  Before/After result = [" + sTrimmedPath + "][" + sPctTrimmed + "].");
            sTrimmedPath = sPctTrimmed;

            sPctTrimmed = sTrimmedPath.Replace("\\", "/");      // Convert any backslash to slash
            Logger.LogDebug("IsMatchingTargetPath.  Prep path from workbook.  (2) convert backslash to slash.  Before/After result = [" + sTrimmedPath + "][" + sPctTrimmed + "].");
            sTrimmedPath = sPctTrimmed;

            // If remaining string does not contain and ":" then is a relative reference and need to add in the drive letter
            // (NOTE: Do "||" condition just in case we did not see "file:///" above or other string is on remote machine [:] so is full path)
            bool bRelPath = sTrimmedPath.Contains(":")==false || sTrimmedPath.StartsWith("//");
            if (bRelPath)
            {
                Logger.LogDebug("IsMatchingTargetPath.  (D-1) Determined that IS relative path to add-in in file: [" + sTrimmedPath + "]");

                // The root of the system folder, for example "C:\", supplies the drive for a path
                // that has none.
                string sSystemDrive = System.IO.Path.GetPathRoot( Environment.GetFolderPath(System.Environment.SpecialFolder.System ) );
                Logger.LogDebug("IsMatchingTargetPath.  (D-2) Found that main drive on system is: [" + sSystemDrive + "]");
                // If no root is found, the relative path is compared as it is.
                if (!string.IsNullOrWhiteSpace(sSystemDrive))
                {
                    sTrimmedPath = sTrimmedPath.Replace("/", "\\");        // First convert any slash to backslash for later compare to config setting which is stored with backslash  

                    // NOTE: If sTrimmedPath is empty since moved with blank sheet to new location, then the combined path will be C:\ (root)
                    // like: C:\  so combine does not add the extra slash
                    // like: C:\Folder\Address\Data_Curve_Fit_Crator.xlam
                    sTrimmedPath = sTrimmedPath.TrimStart("\\".ToCharArray());
                    sTrimmedPath = sTrimmedPath.TrimStart("/".ToCharArray());

                    // Prepend the system drive
                    sTrimmedPath = Path.Combine(sSystemDrive, sTrimmedPath);
                    Logger.LogDebug("IsMatchingTargetPath.  (D-3) Added drive to path and converted to back backslashes: [" + sTrimmedPath + "]");
                }

                Logger.LogDebug("Final path after relative path made into full path for this machine: [" + sTrimmedPath + "].");
            }
            else
            {
                Logger.LogDebug("IsMatchingTargetPath.  (D) Determined that is NOT relative path to add-in in file: [" + sTrimmedPath + "]");
            }

            // Get unopt version of path from registry to compare to unotp version of path from Excel file so we can see what import is available at this machine
            // NOTE: Although after this function called we might point the file to the machine root if the file is for another machine and the add-in was not found on this machine,
            // before that scenario hits we will also need to compare paths to see which one matches the local machine and hence shows the import is avail.  This optimizes the
            // scenario where the Excel file was created/edited on another machine but will be used/shared with this machine.
            string sUnoptLocalPathFromReg = localPathFromReg.Replace("\\", "/");
            Logger.LogDebug("IsMatchingTargetPath.  Local Add-in path, final conversion of any slash to backslash.  Before/After: [" + localPathFromReg + "] [" + sUnoptLocalPathFromReg + "]");

            string sUnoptSpecifiedPathFromPkg = sTrimmedPath.Replace("\\", "/");
            Logger.LogDebug("IsMatchingTargetPath.  Workbook path, final conversion of any slash to backslash.  Before/After: [" + sTrimmedPath + "] [" + sUnoptSpecifiedPathFromPkg + "]");

            Logger.LogVerbose("Final comparison of workbook to system add-in paths (workbook, add-in): [" + sUnoptSpecifiedPathFromPkg + "], [" + sUnoptLocalPathFromReg + "].");

            bool bRetVal = (String.Compare(sUnoptSpecifiedPathFromPkg, sUnoptLocalPathFromReg, StringComparison.InvariantCultureIgnoreCase) == 0);
            Logger.LogVerbose(string.Format("IsMatchingTargetPath returns {0}", bRetVal) );
            return bRetVal;
        }

        /// <summary>
        /// Notify a property changed in this object
        /// </summary>
        /// <param name="propName">Property name</param>
        protected void NotifyPropChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion
    }
}
