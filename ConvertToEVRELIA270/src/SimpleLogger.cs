/*
 * Appends timestamped lines to a single log file and drops a message when logging is off or its
 * priority value is above the threshold. One lock guards both the file name and every write, so a
 * change of Filename waits for a write in progress, and writes from several threads do not
 * interleave. The threshold has its own lock. LogError through LogDebug only fix the priority that
 * is passed to Log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ConvertToEVRELIA270.Interfaces;

namespace ConvertToEVRELIA270
{
    public class SimpleLogger : ISimpleLogger
    {
        private string _filename = string.Empty;
        private object _lock = new object();
        private object _lockThreshold = new object();
        /// <summary>
        /// With Debug as the default threshold, nothing up to Debug is dropped until a lower
        /// threshold is set.
        /// </summary>
        private LogPriority _logThreshold = LogPriority.Debug;
        private bool _isEnabled = true;

        public SimpleLogger()
        {
        }

        public SimpleLogger(string fn)
        {
            this.Filename = fn;
        }

        #region ISimpleLogger Members

        public string Filename
        {
            get { return _filename; }
            set
            {
                // The compare ignores case, so only a real path change is stored; PropertyChanged
                // is raised while the lock is still held.
                if (string.Compare(_filename, value, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    lock (_lock)
                    {
                        _filename = value;
                        NotifyPropChanged("Filename");
                    }
                }
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    NotifyPropChanged("IsEnabled");
                }
            }
        }

        public LogPriority LogThreshold
        {
            get { return _logThreshold; }
            set
            {
                lock (_lockThreshold)
                {
                    if (_logThreshold != value)
                    {
                        _logThreshold = value;
                        NotifyPropChanged("LogThreshold");
                    }
                }
            }
        }

        public bool Log(string msg, LogPriority priority)
        {
            // A priority above the threshold, or any message while the log is off, is dropped but
            // still reported as success.
            if (!IsEnabled || priority > LogThreshold)
            {
                return true;
            }

            lock (_lock)
            {
                // With no file name nothing can be written, so this is the one early exit that
                // reports failure.
                if (string.IsNullOrWhiteSpace(Filename))
                {
                    return false;
                }

                // Each line reads [priority as an integer][local time as
                // year-month-day--hour-minute-second] followed by the message.
                var entry = string.Format("[{0}][{1}] {2}", (int)priority, DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss"), msg);

                try
                {
                    // Missing folders are created on every write, so a log path in a new folder
                    // works without setup; any IO error returns false instead of throwing.
                    var dir = Path.GetDirectoryName(Filename);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    File.AppendAllLines(Filename, new List<string> { entry });
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        public bool LogError(string msg)
        {
            return this.Log(msg, LogPriority.Error);
        }

        public bool LogWarning(string msg)
        {
            return this.Log(msg, LogPriority.Warning);
        }

        public bool LogInfo(string msg)
        {
            return this.Log(msg, LogPriority.Info);
        }

        public bool LogVerbose(string msg)
        {
            return this.Log(msg, LogPriority.Verbose);
        }

        public bool LogDebug(string msg)
        {
            return this.Log(msg, LogPriority.Debug);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        #endregion
    }
}
