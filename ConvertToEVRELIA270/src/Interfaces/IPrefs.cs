/*
 * Describes saved preferences for logging and backup, with methods to read and write them and to
 * convert a preferences object to and from an XML string.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace ConvertToEVRELIA270.Interfaces
{
    public interface IPrefs : INotifyPropertyChanged
    {
        bool LogEnabled { get; set; }
        bool BackupEnabled { get; set; }

        string LogPath { get; set;  }
        string BackupFolder { get; set; }


        /// <summary>
        /// An int here, while ISimpleLogger.LogThreshold is a LogPriority whose values run from 1
        /// to 5.
        /// </summary>
        int LogThreshold { get; set; }

        string ErrMsg { get; set; }

        string PrefFilename { get;  }

        bool WritePrefs();
        bool ReadPrefs();

        string PrefsToXmlString(IPrefs prefs);
        IPrefs PrefsFromXMLString(string xml);
    }
}
