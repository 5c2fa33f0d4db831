/*
 * Turns command-line switches into option flags and, when no action switch is given, asks the user
 * yes/no questions to choose the actions instead. ReadArgsWithValidateAndPrompts is the entry
 * point. It calls ReadArgs, which first runs SplitCombined, then handles help, the prompts and a
 * final confirmation. It then copies Verbose, Silent and Log into the logger and refuses
 * conflicting actions. It returns null when the caller should carry on, or an int the caller uses
 * as its exit code. All text and answers go through the one IConsoleLogger given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DisablePELLEZOAddin
{
    /// <summary>
    /// Determines what the app does based on the command line values
    /// </summary>
    public class ArgReader : IArgReader
    {
        /// <summary>
        /// Backing store for ConsoleLogger, set by the constructor; every message, prompt and
        /// answer in this class passes through it.
        /// </summary>
        IConsoleLogger _cLogger;

        public ArgReader(IConsoleLogger clogger)
        {
            ConsoleLogger = clogger;
            // Init clears Help, Info, Verbose, Log, Menu and DisableAddin; Silent, Quiet and
            // EnableAddin are auto-properties that already start false, so a new reader has every
            // flag off.
            Init();
        }

        /// <summary>
        /// If help has been requested using appropriate arguments
        /// </summary>
        public bool Help { get; set; }


        /// <summary>
        /// Set by /i: lists registry entries without removing them; ReadArgsWithValidateAndPrompts
        /// refuses it together with EnableAddin or DisableAddin.
        /// </summary>
        public bool Info { get; set; }

        /// <summary>
        /// Set if output will be verbose including things like date/time and coloring
        /// </summary>
        public bool Verbose { get; set; }

        /// <summary>
        /// Any output will be logged to the log file
        /// </summary>
        public bool Log { get; set; }

        /// <summary>
        /// Clean Menus
        /// </summary>
        public bool Menu { get; set; }

        /// <summary>
        /// if set, will disable the PELLEZO Add-in by removing all references to it in Excel's registry entries
        /// </summary>
        public bool DisableAddin { get; set; }

        /// <summary>
        /// Say output nowhere and shows no message boxes
        /// </summary>
        public bool Silent { get; set; }

        /// <summary>
        /// Sends final output result to a dialog box instead of to a console window
        /// Doesn't ask for user input
        /// </summary>
        public bool Quiet { get; set; }

        /// <summary>
        /// If set totrue, ill enable the PELLEZOAdd-in in Excel by writing new registry entry to Excel's registry
        /// </summary>
        public bool EnableAddin { get; set; }

        /// <summary>
        /// The logger to use to say output stuff
        /// </summary>
        public IConsoleLogger ConsoleLogger
        {
            get
            {
                return _cLogger;
            }

            set
            {
                _cLogger = value;
            }
        }

        /// <summary>
        /// Reads input arguments and sets the option flags
        /// </summary>
        /// <param name="args"></param>
        public bool ReadArgs(string[] args)
        {
            // Splitting first lets one token carry several switches, so "/v/l" is matched as "/v"
            // and "/l".
            args = SplitCombined(args);

            foreach (string arg in args)
            {
                // Matching is by prefix and ignores case, so "/i", "/Info" and "/ixyz" all set
                // Info, and "/help" sets Help through "/h"; each switch has a different second
                // character, so the order of the checks does not change the result.
                if (arg.StartsWith("/i", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Info = true;
                }
                else if (arg.StartsWith("/v", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Verbose = true;
                }
                else if (arg.StartsWith("/l", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Log = true;
                }
                else if (arg.StartsWith("/?", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Help = true;
                }
                else if (arg.StartsWith("/h", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Help = true;
                }
                else if (arg.StartsWith("/m", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Menu = true;
                }
                else if (arg.StartsWith("/s", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Silent = true;
                }
                else if (arg.StartsWith("/q", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Quiet = true;
                }
                else if (arg.StartsWith("/d", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.DisableAddin = true;
                }
                else if (arg.StartsWith("/e", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.EnableAddin = true;
                }
                else
                {
                    // Stops at the first unknown token, including any token without a leading
                    // slash; flags set by earlier tokens stay set, e.g. "/v bad" leaves Verbose
                    // true when false is returned.
                    return false; // bad argument provided!
                }
            }

            // if here then all good!
            return true;
        }

        /// <summary>
        /// Splits up combination arguments which can happen in some programs and probably some contexts from IPC
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private string[] SplitCombined(string[] args)
        {
            // Builds the expanded argument list in the same order as the input.
            List<string> sargs = new List<string>();
            foreach (string s in args)
            {
                // Tokens shorter than two characters or not starting with '/' pass through
                // unchanged, so ReadArgs later rejects them; a lone "/" is kept as-is and also
                // rejected.
                if (s.Length < 2 || s.StartsWith("/") == false)
                {
                    sargs.Add(s);
                }
                else
                {
                    // Splitting on '/' with empty entries removed and adding the slash back gives
                    // "/v/l" → "/v", "/l" and "//e" → "/e".
                    string[] ss = s.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    foreach(string ix in ss)
                    {
                        sargs.Add("/" + ix);
                    }                    
                }
            }

            return sargs.ToArray();
        }

        private void Init()
        {
            this.Help = false;
            this.Info = false;
            this.Verbose = false;
            this.Log = false;
            this.Menu = false;
            this.DisableAddin = false;
        }

        /// <summary>
        /// Gets a argument list description in a user-friendly one-line comma separated format
        /// </summary>
        /// <returns></returns>
        public string GetArgumentListDesc()
        {
            // Entries always appear in this fixed order, whatever order the switches were typed
            // in; a comma goes in only before the second and later entries, e.g. Info plus Verbose
            // gives "Find ... (remove nothing), Verbose output", and no flags give an empty
            // string.
            var sb = new StringBuilder();
            if (Info)
            {
                sb.Append("Find Excel and PELLEZO Add-in registry entries (remove nothing)");
            }

            if (DisableAddin)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                sb.Append("Disable PELLEZO Add-in in Excel");
            }

            if (Menu)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                sb.Append("Remove stray PELLEZO Add-in menus from Excel");
            }

            if (EnableAddin)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                sb.Append("Enable PELLEZO Add-in in Excel");
            }

            if (Verbose)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                sb.Append("Verbose output");
            }

            if (Log)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                sb.Append("Log (write to log file in temp dir)");
            }

            if (Quiet)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                sb.Append("No user prompts but show final result dialog");
            }

            if (Silent)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                sb.Append("Silent (no user prompts or dialogs)");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets a argument list description in a user-friendly multi-linedescription format
        /// </summary>
        /// <returns></returns>
        public string GetArgumentListDescMultiLine()
        {
            // Each entry starts with a tab and arrow and ends with CRLF, so the result always ends
            // in a line break and the confirmation question can be appended straight after it.
            var sb = new StringBuilder();
            // newline and tab 
            string nltab = "\t-->";
            if (Info)
            {
                sb.Append(nltab + "Find Excel and PELLEZO Add-in registry entries (remove nothing)" + "\r\n");
            }

            if (DisableAddin)
            {
                sb.Append(nltab + "Disable PELLEZO Add-in in Excel" + "\r\n");
            }

            if (Menu)
            {
                sb.Append(nltab + "Remove stray PELLEZO Add-in menus from Excel" + "\r\n");
            }

            if (EnableAddin)
            {
                sb.Append(nltab + "Enable PELLEZO Add-in in Excel" + "\r\n");
            }            

            if (Verbose)
            {
                sb.Append(nltab + "Verbose output" + "\r\n");
            }

            if (Log)
            {
                sb.Append(nltab + "Log (write to log file in temp dir)" + "\r\n");
            }

            if (Quiet)
            {
                sb.Append(nltab + "No user prompts but show final result dialog" + "\r\n");
            }

            if (Silent)
            {
                sb.Append(nltab + "Silent (no user prompts or dialogs)" + "\r\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Shown for /?, for invalid arguments and when no action was given.
        /// </summary>
        public string GetHelpMsg()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Usage: ManagePELLEZOAddin [options]");
            sb.AppendLine("Possible options:");
            sb.AppendLine("/e or /Enable --> Enables DataCurveFitCreator Add-in in Excel.");
            sb.AppendLine("/d or /Disable --> Disables PELLEZO Add-in in Excel (remove all registry entries).");
            sb.AppendLine("/m or /Menu --> Removes any stray DataCurveFitCreator menus from Excel.");
            sb.AppendLine("/i or /Info --> Finds Excel and PELLEZO Add-in registry entries (remove nothing)");
            sb.AppendLine("/v or /Verbose --> Outputs extra information.");
            sb.AppendLine("/l or /Log --> Saves a copy of the run details to a log file in the temp directory.");
            sb.AppendLine("/q or /Quiet --> Runs quietly.  Asks for no user input but shows final result dialog.");
            sb.AppendLine("/s or /Silent --> Runs silently.  Asks for no user input and does not show final result dialog.");
            sb.AppendLine("/? or /help--> Displays this help message and does no other actions.");
            return sb.ToString();
        }

        /// <summary>
        /// Reads in the arguments, validates them and prompts user to enter missing items
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public int? ReadArgsWithValidateAndPrompts(string[] args)
        {
            // read specific over general arguments first
            if (!ReadArgs(args))
            {
                // bad argument provided
                ConsoleLogger.WriteError("Invalid argument(s) provided.");
                // Exits with -1 before the flags reach the logger at the end of this method, so
                // the logger's verbose and silent settings are still as they were when this help
                // text is written.
                ConsoleLogger.WriteWarning(GetHelpMsg(), doAddLineFirst: false, doColor: false);
                ConsoleLogger.AskUserClickEnter();
                return -1;
            }

            // Help wins over every other switch; returning 1 makes the caller stop without doing
            // any work.
            if (Help)
            {
                ConsoleLogger.WriteWarning(GetHelpMsg(), doAddLineFirst: false, doColor: false);
                ConsoleLogger.AskUserClickEnter();
                return 1;
            }

            // Only the four action flags count here, so a run with just /v, /l, /q or /s still
            // goes into the questions.
            if (!Info && !Menu && !DisableAddin && !EnableAddin)
            {
                ConsoleLogger.WriteWarning("No commandline actions entered.", doAddLineFirst: false, doColor: false);
                ConsoleLogger.WriteWarning(GetHelpMsg(), doAddLineFirst: false, doColor: false);
                // Both modes forbid prompting, so a run with no action cannot go on and ends with
                // 1002.
                if (Silent || Quiet)
                {
                    ConsoleLogger.WriteError("Cannot continue.  Cannot prompt to enter actions to perform because Silent or Quiet option selected");
                    return 1002;
                }

                // force output for interactive stuff
                ConsoleLogger.IsSilent = false;
                // IsSilent was forced off just above so the questions are seen even if the logger
                // was silent before.
                ConsoleLogger.WriteCool("You will now be asked about what actions to take...", doAddLineFirst: false, doColor: false);
                // A null answer, meaning cancel or an invalid reply, ends with 10; a yes skips
                // every other action question, so enabling is chosen alone.
                Nullable<bool> yesNoResult = AskQuestionYNQ("Do you want to add the Data Curve Fit Creator Add-in to Excel?");
                if (!yesNoResult.HasValue)
                {
                    OutputCancelMsg();
                    return 10;
                }

                Nullable<bool> menuYN = null;
                Nullable<bool> disableYN = null;
                Nullable<bool> infoYN = null;

                // Reached only when the user declines enabling; the numbers returned on cancel
                // (10, 20, 30) tell which question was cancelled.
                if (yesNoResult.Value == false)
                {
                    // unchecked the add Add-in to Excel
                    disableYN = AskQuestionYNQ("Do you want to disable the Data Curve Fit Creator Add-in with Excel?");
                    if (!disableYN.HasValue)
                    {
                        OutputCancelMsg();
                        return 10;
                    }

                    // see if still checked add add-in - if so then don't check for more stuff
                    infoYN = null;
                    // disableYN always has a value here, because a null answer returned above; the
                    // info question is asked only after a no to disabling, so the prompts can
                    // never select both Info and DisableAddin.
                    if ((disableYN.HasValue && disableYN.Value == false))
                    {
                        infoYN = AskQuestionYNQ("Do you want to list (not remove) all Data Curve Fit Creator Add-in registry entries found registering the add-in with Excel?");
                        if (!infoYN.HasValue)
                        {
                            OutputCancelMsg();
                            return 20;
                        }
                    }

                    menuYN = AskQuestionYNQ("Do you want to check for and remove any stray Data Curve Fit Creator Add-in menus in Excel?");
                    if (!menuYN.HasValue)
                    {
                        OutputCancelMsg();
                        return 30;
                    }

                    // if nothing checked, we're done
                    if ((!disableYN.HasValue || disableYN.Value == false) &&
                            (!infoYN.HasValue || infoYN.Value == false) &&
                            (!menuYN.HasValue || menuYN.Value == false))
                    {
                        // Returns 40 before the verbose and log questions when disable, info and
                        // menu were all declined.
                        ConsoleLogger.WriteWarning("No actions selected. Now exiting...");
                        return 40;
                    }

                } // not adding 

                // Cancelling this question (50) or the log question (60) exits without the cancel
                // message that the earlier questions print.
                Nullable<bool> verboseYN = AskQuestionYNQ("Do you want verbose output (to see extra information instead of just a result summary)?");
                if (!verboseYN.HasValue)
                {
                    return 50;
                }

                Nullable<bool> logYN = AskQuestionYNQ("Do you want to log results to disk (saved in temp folder)?");
                if (!logYN.HasValue)
                {
                    return 60;
                }

                // if here then we have all inputs so we can modify arg reader 
                Info = (infoYN.HasValue && infoYN.Value);
                // The flags, Info included, are overwritten only once every answer is in, so a
                // cancel partway leaves the parsed flags untouched; a question never asked stays
                // null and becomes false, e.g. when enabling, Info, Menu and DisableAddin all end
                // false.
                Verbose = (verboseYN.HasValue && verboseYN.Value);
                Log = (logYN.HasValue && logYN.Value);
                Menu = (menuYN.HasValue && menuYN.Value);
                DisableAddin = (disableYN.HasValue && disableYN.Value);
                EnableAddin = (yesNoResult.HasValue && yesNoResult.Value);
            }

            // Asked for typed switches and prompted choices alike, unless Silent or Quiet; any
            // answer other than yes, including cancel, returns 2.
            if (!Silent && !Quiet)
            {
                // force output for interactive stuff
                ConsoleLogger.IsSilent = false;
                // The multi-line list already ends in CRLF, so the question starts on its own
                // line.
                string question = "You selected the following options:\r\n" + this.GetArgumentListDescMultiLine() + "Do you want to continue?";
                Nullable<bool> yesNoResult = AskQuestionYNQ(question);
                if (!yesNoResult.HasValue || yesNoResult.Value == false)
                {
                    OutputCancelMsg();
                    return 2;
                }
            }

            // if here then we should be good to go.  
            // just need to set stuff on the console

            ConsoleLogger.IsVerbose = Verbose;
            // IsSilent may have been forced off for the prompts and is now set back to the Silent
            // flag.
            ConsoleLogger.IsSilent = Silent;

            if (Log)
            {
                ConsoleLogger.IsLogToFile = true;

                // If no log file name comes back, Log is turned off, so later checks of Log see
                // false even though /l was given.
                if (string.IsNullOrEmpty(ConsoleLogger.SetupLogFile()))
                {
                    Log = false;
                }
                else
                {
                    // The name is read from LogFn only after SetupLogFile has returned a non-empty
                    // result.
                    ConsoleLogger.WriteInfo("Log file setup at [" + ConsoleLogger.LogFn + "].", doAddLineFirst: true, doColor: false);
                }
            }

            // lets refuse certain invalid argument combinations
            if (EnableAddin)
            {
                // add addin
                if (Menu || DisableAddin)
                {
                    // These checks run after logging is set up and after the confirmation, so a
                    // user may confirm and then still be refused. Only typed switches can reach
                    // them, because the prompts never combine enabling with another action. Each
                    // case has its own code: 1001, 1022 or 1032.
                    ConsoleLogger.WriteError("You entered at least one invalid argument.  If you are enabling the PELLEZO Add-in, then the /d (Disable) and /m (MenuClean) options aren't valid becuase you're adding, not removing, the PELLEZO Add-in.");
                    return 1001;
                }

                if (Info)
                {
                    ConsoleLogger.WriteError("You entered at least one invalid argument.  If you are enabling the PELLEZO Add-in, then the /I (Info) option is not valid.  You can use the /i (Info) option alone to get information about Excel ad-in registry entries.");
                    return 1022;
                }
            }

            // Menu may still be combined with either Info or DisableAddin; only this pair is
            // refused.
            if (Info && DisableAddin)
            {
                ConsoleLogger.WriteError("You entered at least one invalid argument.  The /I (Info) option only lists Excel and add-in registry entries but does not remove them.  The /d (Disable) option actually removes the PELLEZO Add-in registry entries to disable it in Excel.");
                return 1032;
            }


            // Null means every check passed and the flags are final; any number returned above is
            // passed back by the caller as its exit code.
            return null;
        }

        /// <summary>
        /// Returns asnwer as bool if 'Y' or 'N', or null if Cancelled or invalid answer.
        /// </summary>
        /// <param name="question"></param>
        /// <returns></returns>
        private Nullable<bool> AskQuestionYNQ(string question)
        {
            // Delegates to the shared logger, so prompts follow that logger's settings.
            return ConsoleLogger.AskQuestionYNQ(question);
        }

        private void OutputCancelMsg()
        {
            // Prints without colour; the caller chooses which exit code goes with the cancel.
            ConsoleLogger.WriteWarning("Cancelled.  Exiting now.", doAddLineFirst: false, doColor: false);
        }
    }
}
