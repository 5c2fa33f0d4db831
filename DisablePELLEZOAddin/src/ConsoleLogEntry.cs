/*
 * Holds one message with its entry type, whether it goes to the console and to the log, whether it
 * counts as verbose information, and a timestamp. Every value is set once in the constructor and
 * is read-only afterwards.
 */
using System;

namespace DisablePELLEZOAddin
{
    /// <summary>
    /// Contains message and meta data about how&where to output it
    /// </summary>
    class ConsoleLogEntry : IConsoleLogEntry
    {
        public ConsoleLogEntry(string msg, ConsoleLogEntryType entryType, bool forConsole, bool forLog, bool isVerboseInfo)
        {
            Msg = msg;
            EntryType = entryType;
            ForConsole = forConsole;
            ForLog = forLog;
            IsVerboseInfo = isVerboseInfo;
            // DateTime.Now is local time captured at construction, so the timestamp marks when the
            // entry was created.
            TimeStamp = DateTime.Now;
        }

        public ConsoleLogEntryType EntryType { get; private set; }

        public DateTime TimeStamp { get; private set; }

        public string Msg { get; private set; }

        public bool ForConsole { get; private set; }

        public bool ForLog { get; private set; }

        public bool IsVerboseInfo { get; private set; }
    }
}
