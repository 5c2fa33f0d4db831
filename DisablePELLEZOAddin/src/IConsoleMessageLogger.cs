using System;

namespace DisablePELLEZOAddin
{
    /// <summary>
    /// One logged message, marked for console output, file output, or both.
    /// </summary>
    public interface IConsoleLogEntry
    {
        ConsoleLogEntryType EntryType { get; }
        DateTime TimeStamp { get; }
        string Msg { get; }
        bool ForConsole { get; }
        bool ForLog { get; }
        /// <summary>
        /// Verbose entries are meant to appear only when verbose output is on.
        /// </summary>
        bool IsVerboseInfo { get; }
    }

    /// <summary>
    /// Writes colored console messages and can copy them to a log file.
    /// </summary>
    public interface IConsoleLogger
    {
        void AskUserClickEnter();
        /// <summary>
        /// Null stands for the third answer, Q, alongside yes and no.
        /// </summary>
        bool? AskQuestionYNQ(string question);
        string LogFn { get; }
        /// <summary>
        /// Returns the path of the log file it prepared.
        /// </summary>
        string SetupLogFile();

        bool IsVerbose{get;set;}
        bool IsSilent { get; set; }
        bool IsLogToFile { get; set; }

        /// <summary>
        /// By default a message goes to both the console and the log; isVerbose marks it as detail.
        /// doAddLineFirst writes a blank line before it; doColor false keeps the console's own color.
        /// </summary>
        void WriteError(string msg, bool isVerbose = false, bool addToLog = true, bool writeToConsole = true, bool doAddLineFirst = false, bool doColor = true);
        void WriteWarning(string msg, bool isVerbose = false, bool addToLog = true, bool writeToConsole = true, bool doAddLineFirst = false, bool doColor = true);
        void WriteCool(string msg, bool isVerbose = false, bool addToLog = true, bool writeToConsole = true, bool doAddLineFirst = false, bool doColor = true);
        void WriteSuccess(string msg, bool isVerbose = false, bool addToLog = true, bool writeToConsole = true, bool doAddLineFirst = false, bool doColor = true);
        void WriteStd(string msg, bool isVerbose = false, bool addToLog = true, bool writeToConsole = true, bool doAddLineFirst = false, bool doColor = true);
        void WriteInfo(string msg, bool isVerbose = false, bool addToLog = true, bool writeToConsole = true, bool doAddLineFirst = false, bool doColor = true);
    }
}
