/*
 * Writes messages to the console through an IConsoleColorWriter and records each one in a list,
 * whatever its console or log flags. Each Write method passes its entry type to the private Write,
 * the single path. Write stores the entry, shows it unless silent or an unwanted verbose message,
 * and appends it to the log file once SetupLogFile has set LogFn and IsLogToFile is on. The Ask
 * methods print a prompt and then block until a console line is read.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DisablePELLEZOAddin
{
    /// <summary>
    /// Writes messages to the console in a color per entry type and keeps every message, so that a
    /// log file set up later still gets the earlier ones.
    /// </summary>
    class ConsoleLoggerStd : IConsoleLogger
    {
        /// <summary>
        /// Grows with every call to Write and is never cleared; SetupLogFile walks it to fill a new
        /// file.
        /// </summary>
        private readonly List<ConsoleLogEntry> _entries = new List<ConsoleLogEntry>();

        /// <summary>
        /// Holds a color for each of the six entry types, so the lookup in Write cannot miss.
        /// Console.ForegroundColor is used instead when doColor is false.
        /// </summary>
        private static readonly Dictionary<ConsoleLogEntryType, ConsoleColor> _colors = new Dictionary<ConsoleLogEntryType, ConsoleColor>
        {
            { ConsoleLogEntryType.Error, ConsoleColor.Red },
            { ConsoleLogEntryType.Warning, ConsoleColor.Yellow },
            { ConsoleLogEntryType.Cool, ConsoleColor.Cyan },
            { ConsoleLogEntryType.Success, ConsoleColor.Green },
            { ConsoleLogEntryType.Std, ConsoleColor.White },
            { ConsoleLogEntryType.Info, ConsoleColor.Gray },
        };

        public ConsoleLoggerStd(IConsoleColorWriter colorWriter)
        {
            ColorWriter = colorWriter;
        }

        public IConsoleColorWriter ColorWriter { get; private set; }

        /// <summary>
        /// Stays empty until SetupLogFile succeeds; while it is empty, Write appends to no file,
        /// even with IsLogToFile set.
        /// </summary>
        public string LogFn { get; private set; } = string.Empty;

        public bool IsVerbose { get; set; }

        public bool IsSilent { get; set; }

        public bool IsLogToFile { get; set; }

        public void AskUserClickEnter()
        {
            WriteInfo("Press <Enter> key to continue...", doAddLineFirst: true, doColor: false);
            Console.ReadLine();
        }

        /// <summary>
        /// Returns true for an answer starting with 'Y', false for 'N', else null (Q(uit) or anything else)
        /// </summary>
        public bool? AskQuestionYNQ(string question)
        {
            WriteCool(question, doColor: false);
            WriteInfo("Answer Y(es), N(o), or Q(uit) and then press <Enter> key...", doColor: false);

            // Only the first character counts, in either case: "yes" or "Y" gives true, "no" gives
            // false, and "q", "" or "maybe" give null.
            string answer = Console.ReadLine();
            if (answer.StartsWith("y", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            if (answer.StartsWith("n", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            return null;
        }

        /// <summary>
        /// Creates a log file in the temp folder holding every message logged so far; the later ones
        /// are added as they come. Returns its path, or empty on failure.
        /// </summary>
        public string SetupLogFile()
        {
            // The name carries the time down to milliseconds, so setups at different milliseconds
            // get different files.
            string fn = Path.Combine(Path.GetTempPath(), "ManagePELLEZOAddin_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".log");
            try
            {
                // Creates the file, or empties one of the same name. LogFn must be set before the
                // replay, because AddToLogFile appends to LogFn.
                File.WriteAllText(fn, string.Empty);
                LogFn = fn;
                _entries.ForEach(AddToLogFile);
            }
            catch (Exception ex)
            {
                // A failure during the replay also lands here, so LogFn goes back to empty and
                // later writes skip the file.
                LogFn = string.Empty;
                WriteError("Could not set up log file [" + fn + "] - " + ex.Message, addToLog: false);
            }

            return LogFn;
        }

        /// <summary>
        /// The Write methods differ only in the entry type they pass; by default each gives a
        /// normal, logged, colored console line.
        /// </summary>
        public void WriteError(string msg, bool isVerbose = false, bool addToLog = true, bool writeToConsole = true, bool doAddLineFirst = false, bool doColor = true)
        {
            Write(ConsoleLogEntryType.Error, msg, isVerbose, addToLog, writeToConsole, doAddLineFirst, doColor);
        }

        public void WriteWarning(string msg, bool isVerbose = false, bool addToLog = true, bool writeToConsole = true, bool doAddLineFirst = false, bool doColor = true)
        {
            Write(ConsoleLogEntryType.Warning, msg, isVerbose, addToLog, writeToConsole, doAddLineFirst, doColor);
        }

        public void WriteCool(string msg, bool isVerbose = false, bool addToLog = true, bool writeToConsole = true, bool doAddLineFirst = false, bool doColor = true)
        {
            Write(ConsoleLogEntryType.Cool, msg, isVerbose, addToLog, writeToConsole, doAddLineFirst, doColor);
        }

        public void WriteSuccess(string msg, bool isVerbose = false, bool addToLog = true, bool writeToConsole = true, bool doAddLineFirst = false, bool doColor = true)
        {
            Write(ConsoleLogEntryType.Success, msg, isVerbose, addToLog, writeToConsole, doAddLineFirst, doColor);
        }

        public void WriteStd(string msg, bool isVerbose = false, bool addToLog = true, bool writeToConsole = true, bool doAddLineFirst = false, bool doColor = true)
        {
            Write(ConsoleLogEntryType.Std, msg, isVerbose, addToLog, writeToConsole, doAddLineFirst, doColor);
        }

        public void WriteInfo(string msg, bool isVerbose = false, bool addToLog = true, bool writeToConsole = true, bool doAddLineFirst = false, bool doColor = true)
        {
            Write(ConsoleLogEntryType.Info, msg, isVerbose, addToLog, writeToConsole, doAddLineFirst, doColor);
        }

        private void Write(ConsoleLogEntryType entryType, string msg, bool isVerbose, bool addToLog, bool writeToConsole, bool doAddLineFirst, bool doColor)
        {
            // The entry is stored before any filter, so silent and verbose-only messages are still
            // there for a log file set up later.
            var entry = new ConsoleLogEntry(msg, entryType, writeToConsole, addToLog, isVerbose);
            _entries.Add(entry);

            // verbose messages reach the console only in verbose mode, and nothing does while silent
            if (writeToConsole && !IsSilent && (!isVerbose || IsVerbose))
            {
                if (doAddLineFirst)
                {
                    // Writes an empty message first, in the current color, ahead of the real one.
                    ColorWriter.ConsoleColorWrite(string.Empty, Console.ForegroundColor);
                }

                ColorWriter.ConsoleColorWrite(msg, doColor ? _colors[entryType] : Console.ForegroundColor);
            }

            // IsSilent and IsVerbose do not gate this step, so a message hidden from the console
            // still reaches the file.
            if (IsLogToFile && LogFn.Length > 0)
            {
                AddToLogFile(entry);
            }
        }

        private void AddToLogFile(ConsoleLogEntry entry)
        {
            // Entries not flagged for the log are skipped, both here and during the replay. A
            // written line holds the timestamp to milliseconds, the entry type in brackets, then
            // the message.
            if (entry.ForLog)
            {
                File.AppendAllText(LogFn, entry.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + entry.EntryType + "] " + entry.Msg + Environment.NewLine);
            }
        }
    }
}
