/*
 * Holds the program's preferences for logging, backup and log threshold, and stores them as an XML
 * file. The constructor fills per-user default paths for the log file and backup folder.
 * WritePrefs serialises this instance with PrefsToXmlString and writes it to the machine-wide
 * PrefFilename. ReadPrefs reads that file and parses it with PrefsFromXMLString into a temporary
 * instance, then copies the values across. Both file methods clear ErrMsg first, and WritePrefs
 * puts its failure reason there; each property raises PropertyChanged only on a real change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ConvertToEVRELIA270.Interfaces;

namespace ConvertToEVRELIA270
{
    /// <summary>
    /// An XML file is used to access/modify preferences
    /// </summary>
    public class Prefs : IPrefs
    {
        #region Constructors

        /// <summary>
        /// The remaining defaults come from the field initialisers: logging and backup on,
        /// threshold Info.
        /// </summary>
        public Prefs()
        {
            InitVals();
        }

        #endregion

        #region Member variables

        /// <summary>
        /// These names serve both as the XML element names when writing and as the lookup keys when
        /// reading, so renaming one changes the file format, and a setting saved under the old name
        /// falls back to its default on load.
        /// </summary>
        public readonly string CPrefsRoot = "EVRELIAConverterPrefs";
        public readonly string CLogEnabled = "LogEnabled";
        public readonly string CBackupEnabled = "BackupEnabled";
        public readonly string CLogPath = "LogPath";
        public readonly string CBackupFolder = "BackupFolder";
        public readonly string CLogThreshold = "LogThreshold"; 

        private bool _logEnabled = true;
        private bool _backupEnabled = true;
        private string _logPath = string.Empty;
        private string _backupFolder = string.Empty;
        private int _logThreshold = (int)LogPriority.Info;
        private string _errMsg = string.Empty;

        #endregion

        #region Methods

        /// <summary>
        /// Creates and xml formatted string of the specific preferences
        /// </summary>
        public string PrefsToXmlString(IPrefs prefs)
        {
            // Builds a single root element with one child per setting; XElement writes the
            // booleans as "true" or "false", which bool.TryParse accepts when they are read back.
            XElement root = new XElement(CPrefsRoot,
                new XElement(CLogEnabled, prefs.LogEnabled),
                new XElement(CBackupEnabled, prefs.BackupEnabled),
                new XElement(CLogPath, prefs.LogPath),
                new XElement(CBackupFolder, prefs.BackupFolder),
                new XElement(CLogThreshold, prefs.LogThreshold));

            XDocument xDoc = new XDocument(
                new XDeclaration("1.0", "UTF-16", null),
                root);

            return xDoc.ToString();
        }

        /// <summary>
        /// Reads in preferences that are stored as an XML formatted string.
        /// </summary>
        public IPrefs PrefsFromXMLString(string xml)
        {
            // Null is returned for an empty or unparsable string, and ReadPrefs treats that as a
            // failed read.
            Prefs retVal = null;

            XDocument xDoc = null;
            if (!string.IsNullOrWhiteSpace(xml))
            {
                try
                {
                    xDoc = XDocument.Parse(xml);
                }
                catch (Exception)
                {
                    // just swallow it
                }
            }

            if (xDoc != null)
            {
                // A fresh Prefs starts from the defaults, so a missing or unparsable bool or int
                // element keeps its default instead of failing the whole read.
                retVal = new Prefs();

                // Log enabled
                var logEnabled = GetBoolXmlVal(xDoc, CLogEnabled);
                if (logEnabled.HasValue) { retVal.LogEnabled = logEnabled.Value; }

                var backupEnabled = GetBoolXmlVal(xDoc, CBackupEnabled);
                if (backupEnabled.HasValue) { retVal.BackupEnabled = backupEnabled.Value; }

                var thresh = GetIntXmlVal(xDoc, CLogThreshold);
                // Goes through the LogThreshold setter, so a number outside the Error..Debug range
                // is dropped and the default stays.
                if (thresh.HasValue) { retVal.LogThreshold = thresh.Value; }

                // A missing string element yields null here, and that null replaces the default
                // path.
                retVal.LogPath = GetStringXmlVal(xDoc, CLogPath);
                retVal.BackupFolder = GetStringXmlVal(xDoc, CBackupFolder);
            }

            return retVal;
        }

        /// <summary>
        /// Attempts to write the current preferences to disk.
        /// </summary>
        /// <returns>Whether or not the preferences were successfully stored to disk.</returns>
        public bool WritePrefs()
        {
            // Passing this means the values written are the live ones on this instance.
            var xml = PrefsToXmlString(this);
            ErrMsg = string.Empty;

            if (string.IsNullOrWhiteSpace(xml))
            {
                ErrMsg = "Unable to create pref xml";
                return false;
            }

            try
            {
                // The folder is created first because File.WriteAllText does not create missing
                // directories.
                var fol = Path.GetDirectoryName(PrefFilename);
                if (!Directory.Exists(fol))
                {
                    Directory.CreateDirectory(fol);
                }
                File.WriteAllText(PrefFilename, xml);
            }
            catch (Exception ex)
            {
                // Any IO or permission failure ends up here; the message joins a text fetched by
                // key from Global.GetString with the exception message.
                ErrMsg = Global.GetString("ProblemWhileSavingPreferencesToDisk") + ": " + ex.Message + ".";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attempts to find and read in the preference file.
        /// </summary>
        /// <returns>
        /// Returns true if the prefererences were read successfully.  Otherwise it returns false and
        /// the preferences will remain with there current, possibly default, values.
        /// </returns>
        public bool ReadPrefs()
        {
            // Clearing first keeps a stale message from an earlier call from surviving; the read
            // failures below return false without setting a new message.
            ErrMsg = string.Empty;

            if (!File.Exists(PrefFilename)) { return false; }

            string xml = String.Empty;
            try
            {
                xml = File.ReadAllText(PrefFilename);
            }
            catch (Exception)
            {
                return false;
            }

            // Parsing goes into a separate instance, so on bad XML nothing on this object changes
            // and the current values stay.
            var prefs = PrefsFromXMLString(xml);
            if (prefs != null)
            {
                BackupEnabled = prefs.BackupEnabled;
                BackupFolder = prefs.BackupFolder;
                LogEnabled = prefs.LogEnabled;
                LogPath = prefs.LogPath;
                LogThreshold = prefs.LogThreshold;
            }
            else
            {
                return false;
            }

            return true;
        }

        #endregion

        #region IPrefs Members

        public bool LogEnabled
        {
            get { return _logEnabled; }
            set
            {
                if (_logEnabled != value)
                {
                    _logEnabled = value;
                    NotifyPropChanged("LogEnabled");
                }
            }
        }

        public bool BackupEnabled
        {
            get { return _backupEnabled; }
            set
            {
                if (_backupEnabled != value)
                {
                    _backupEnabled = value;
                    NotifyPropChanged("BackupEnabled");
                }
            }
        }

        public string LogPath
        {
            get { return _logPath; }
            set
            {
                // The compare ignores case, so changing only the letter case of a path neither
                // stores it nor raises PropertyChanged.
                if (string.Compare(_logPath, value, true) != 0)
                {
                    _logPath = value;
                    NotifyPropChanged("LogPath");
                }
            }
        }

        public string BackupFolder
        {
            get { return _backupFolder; }
            set
            {
                if (string.Compare(_backupFolder, value, true) != 0)
                {
                    _backupFolder = value;
                    NotifyPropChanged("BackupFolder");
                }
            }
        }

        public int LogThreshold
        {
            get { return _logThreshold; }
            set
            {
                if (_logThreshold != value)
                {
                    // Out-of-range values are ignored without notice; the check relies on
                    // LogPriority.Error having a value no higher than LogPriority.Debug.
                    if (value >= (int)LogPriority.Error && value <= (int)LogPriority.Debug)
                    {
                        _logThreshold = value;
                        NotifyPropChanged("LogThreshold");
                    }
                }
            }
        }

        public string ErrMsg
        {
            get { return _errMsg; }
            set
            {
                // Also case-insensitive, so a message that differs only in case is not stored.
                if (string.Compare(_errMsg, value, true) != 0)
                {
                    _errMsg = value;
                    NotifyPropChanged("ErrMsg");
                }
            }
        }

        /// <summary>
        /// Gets the default file name and path for preferences.
        /// </summary>
        public string PrefFilename
        {
            // Rebuilt on every read from the common application data folder plus a fixed subfolder
            // and file name.
            get { return Path.Combine(new List<string>
            {
                // Common Application Data folder on the computer - will be the same for all users
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "DataCurveFitCreator", "DFCFAConverterPrefs.xml"
            }.ToArray()); }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gives a per-user default of ApplicationData, then a subfolder named Global.AppNameShort,
        /// then a file of that same name ending in .log; the backup folder below sits in the same
        /// subfolder.
        /// </summary>
        private string GetDefaultLogPath()
        {
            // ApplicationData folder on the computer - will be private to each user
            return Path.Combine(new List<string>
            {
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Global.AppNameShort, Global.AppNameShort + ".log"
            }.ToArray());
        }

        private string GetDefaultBackupFolder()
        {
            // ApplicationData folder on the computer - will be private to each user
            return Path.Combine(new List<string>
            {
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Global.AppNameShort, "Backup"
            }.ToArray());
        }
        
        private void InitVals()
        {
            LogPath = GetDefaultLogPath();
            BackupFolder = GetDefaultBackupFolder();
        }

        /// <summary>
        /// Takes the first element with that name at any depth, not only directly under the root;
        /// returns null when the element is absent or its text is not "true" or "false" in any
        /// letter case.
        /// </summary>
        private bool? GetBoolXmlVal(XDocument xdoc, string boolElemName)
        {
            bool? retVal = null;

            if (xdoc != null)
            {
                var xElem = xdoc.Descendants(boolElemName).FirstOrDefault();
                bool confValue;
                bool canParseBool = false;
                if (xElem != null)
                {
                    canParseBool = bool.TryParse(xElem.Value, out confValue);
                    if (canParseBool)
                    {
                        retVal = confValue;
                    }
                }
            }

            return retVal;
        }

        private string GetStringXmlVal(XDocument xdoc, string stringElemName)
        {
            string retVal = null;
            if (xdoc != null)
            {
                var xElem = xdoc.Descendants(stringElemName).FirstOrDefault();
                if (xElem != null)
                {
                    retVal = xElem.Value;
                }

            }

            return retVal;
        }

        /// <summary>
        /// Same lookup as GetBoolXmlVal but for whole numbers; text such as "2.5" or an empty
        /// element gives null.
        /// </summary>
        private int? GetIntXmlVal(XDocument xdoc, string intElemName)
        {
            int? retVal = null;

            if (xdoc != null)
            {
                var xElem = xdoc.Descendants(intElemName).FirstOrDefault();
                int confValue;
                bool canParseInt = false;
                if (xElem != null)
                {
                    canParseInt = int.TryParse(xElem.Value, out confValue);
                    if (canParseInt)
                    {
                        retVal = confValue;
                    }
                }
            }

            return retVal;
        }
        #endregion

        #region INotifyPropertyChanged implementation

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }


        #endregion

    }
}
