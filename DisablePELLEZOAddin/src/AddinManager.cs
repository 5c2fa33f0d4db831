namespace DisablePELLEZOAddin
{
    /// <summary>
    /// Runs the actions chosen by the ArgReader in a fixed order: find registry keys, enable, info,
    /// disable, then menu cleaning. The return value is the process exit code.
    /// </summary>
    class AddinManager : IAddinManager
    {
        public AddinManager(IArgReader argReader, IConsoleLogger clogger, IInteraction interaction,
            IOfficeAddinRegKeyFinder keyFinder, IAddinAdder addinAdder, IDCFCAddinPathFinder evreliaPathFinder, IEvreliaVbsMenuCleaner vbsMenuCleaner, ICertInstaller dcertInstaller)
        {
            this.ArgReader = argReader;
            CLogger = clogger;
            Interaction = interaction;
            KeyFinder = keyFinder;
            AddinEnabler = addinAdder;
            EVRELIAPathFinder = evreliaPathFinder;
            VBSMenuCleaner = vbsMenuCleaner;
            DCertInstaller = dcertInstaller;
        }

        public IArgReader ArgReader { get; set; }

        public IConsoleLogger CLogger { get; set; }

        public IInteraction Interaction { get; set; }

        public IOfficeAddinRegKeyFinder KeyFinder { get; set; }

        public IAddinAdder AddinEnabler { get; set; }

        public IDCFCAddinPathFinder EVRELIAPathFinder { get; set; }

        public IEvreliaVbsMenuCleaner VBSMenuCleaner { get; set; }

        public ICertInstaller DCertInstaller { get; set; }

        public int RunTasks(string[] args)
        {
            var myArgReader = ArgReader;
            var myLogger = CLogger;
            bool isError = false;
            string finalMsg = string.Empty;
            var interac = this.Interaction;

            try
            {
                // always read args first because they determine what's displayed
                int? readArgsResult = myArgReader.ReadArgsWithValidateAndPrompts(args);
                if (readArgsResult.HasValue)
                {
                    // this handles cases where this item has processed args and need to handle the return now.
                    // so just return the value
                    return readArgsResult.Value;
                }

                // live now!

                // find office installations
                IOfficeAddinRegKeyFinder keyFinder = KeyFinder;
                // DisableAddin and Info also search for the existing add-in entries, to remove or
                // to list them, rather than the version root keys alone.
                if (!keyFinder.FindAllAddinRootRegKeys(myArgReader.DisableAddin || myArgReader.Info))
                {
                    // failed!
                    string problem = myArgReader.EnableAddin ? "Problem finding Excel versions in registry" : "Problem finding PELLEZO Add-in entries in registry";
                    myLogger.WriteError("Exiting now due to error - " + problem + " [" + keyFinder.ErrMsg + "] ");
                    return -148;
                }

                if (myArgReader.EnableAddin)
                {
                    // do all the work here to enable PELLEZO Add-in
                    // do actual enabling of addin
                    var r = AddinEnabler.AddAddinNow();
                    if (!r.HasValue)
                    {
                        string msg = "No versions of " + Global.CApp + " were found installed so PELLEZO Add-in could not be added";
                        myLogger.WriteWarning(msg);
                        finalMsg = msg;
                        isError = true; // treat this as an error for sound and for final error dialogs
                        // Exit code 99 means no Excel was found. The finally block still shows the
                        // dialog in Quiet mode as an error.
                        return 99;
                    }
                    else
                    {
                        if (r.Value == true)
                        {
                            string msg = "PELLEZO Add-in added successfully.";
                            myLogger.WriteSuccess(msg);
                            finalMsg = msg;
                        }
                        else
                        {
                            string msg = "Unable to add PELLEZO Add-in.";
                            if (this.ArgReader.Verbose == false && this.ArgReader.Log == false)
                            {
                                msg += "  For more details, run with /v (verbose) or /L (log) options.";
                            }

                            myLogger.WriteError(msg);
                            isError = true;
                            finalMsg = msg;
                        }
                    }
                }


                // output found registry items
                if (myArgReader.Info)
                {
                    // Info returns here, before disable or menu cleaning run. ArgReader refuses
                    // Info together with Enable or Disable, but allows Info with Menu, and in that
                    // case the menu step is skipped.
                    myLogger.WriteStd($"Completed listing PELLEZO Add-in registry entries.  Run this with /d (DisableAdd-in) option to remove any registry entries found.");
                    return 0;
                }

                if (myArgReader.DisableAddin)
                {
                    // PELLEZO Add-in is disabled by removing registry entry keys
                    if (keyFinder.DicKeysToDelPerVersion.Count == 0)
                    {
                        string msg = "No versions of " + Global.CApp + " were found installed so there were no associated PELLEZO Add-in registry entries to remove.";
                        myLogger.WriteWarning(msg);
                        finalMsg = msg;
                    }
                    else
                    {
                        // found some to delete, so go ahead and do then
                        if (!keyFinder.RemoveAllKeysNow())
                        {
                            string msg = "Exiting now.  Failed to clean add-in registry entries [" + keyFinder.ErrMsg + "]";
                            myLogger.WriteError(msg);
                            finalMsg = msg;
                            isError = true;
                            return -231;
                        }
                        else
                        {
                            string msg = "Removal of PELLEZO Add-in registry entries completed successfully.";
                            myLogger.WriteSuccess(msg);
                            finalMsg = msg;
                        }
                    }
                }

                if (myArgReader.Menu)
                {
                    // check for and remove any stray PELLEZO Add-in manu entries in Excel
                    // this uses VBA script which requires enabling trusted access for VBA projects:
                    // https://support.office.com/en-US/article/Enable-or-disable-macros-in-Office-files-12b036fd-d140-4e74-b45e-16fed1a7e5c6#bm1

                    // verify that Excel versions were found in original keyFinder
                    if (keyFinder.DicKeysToDelPerVersion == null || keyFinder.DicKeysToDelPerVersion.Count == 0)
                    {
                        myLogger.WriteWarning("No need to check for stray EVRELIA menus in Excel because no Excel version seems to be installed.");
                    }
                    else
                    {
                        IEvreliaVbsMenuCleaner vbsCleaner = VBSMenuCleaner;
                        bool isCleanMenuSuccessful = vbsCleaner.RunVbsMenuCleaner();
                        if (!isCleanMenuSuccessful)
                        {
                            myLogger.WriteError("Exiting now.  Failed to clean add-in menu entries [" + vbsCleaner.ErrMsg + "]");
                            if (finalMsg.Length > 0)
                            {
                                finalMsg += "\r\n\r\n";
                            }

                            finalMsg += "Failed to clean add -in menu entries[" + vbsCleaner.ErrMsg + "]";
                            isError = true;
                        }
                        else
                        {
                            myLogger.WriteSuccess("PELLEZO Add-in menu cleaning of Excel completed successfully.");
                            if (finalMsg.Length > 0)
                            {
                                finalMsg += "\r\n\r\n";
                            }

                            finalMsg += "PELLEZO Add-in menu cleaning of Excel completed successfully.";
                        }
                    }
                }

                // A failed add or menu cleaning sets isError: the exit code is then -2, and the
                // final dialog shows the failure.
                return isError ? -2 : 0;
            }
            finally
            {
                // This runs on every return, including early ones. Interactive runs wait for
                // Enter, and Quiet runs show only the collected summary.
                if (!myArgReader.Silent && !myArgReader.Quiet)
                {
                    myLogger.AskUserClickEnter();
                }

                if (myArgReader.Quiet && finalMsg.Length > 0)
                {
                    interac.MessageBoxSimple(finalMsg, isError);
                }
            }
        }
    }
}
