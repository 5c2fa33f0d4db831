/*
 * Describes a logger that writes to Filename and can be switched on or off. Each level-specific
 * method takes a message, and every log call returns a bool.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ConvertToEVRELIA270.Interfaces
{
    public interface ISimpleLogger : INotifyPropertyChanged
    {
        string Filename { get; set; }
        bool Log(string msg, LogPriority priority);
        bool LogError(string msg);
        bool LogWarning(string msg);
        bool LogInfo(string msg);
        bool LogVerbose(string msg);
        bool LogDebug(string msg);

        LogPriority LogThreshold { get; set; }

        bool IsEnabled { get; set; }
   }

    /// <summary>
    /// Lower numbers mean more severe messages: Error is 1 and Debug is 5.
    /// </summary>
    public enum LogPriority
    {
        Error = 1,
        Warning = 2,
        Info = 3,
        Verbose = 4,
        Debug = 5
    }
}
