using System;
using System.Configuration;
using System.IO;

namespace DalsaRex
{
    /// <summary>
    /// The add-in's names, limits and files, and the support site's addresses. The addresses are
    /// read from the appSettings of the host program's config file.
    /// </summary>
    static class Global
    {
        public const string AppName = "EVRELIA Excel Utility";

        /// <summary>
        /// The product name sent to the support site with a comment
        /// </summary>
        public const string AppID = "EVRELIAExcelUtil";

        public static string AppVersionUIString => typeof(Global).Assembly.GetName().Version.ToString();

        public const int MaxCommentNumChars = 4000;

        /// <summary>
        /// The saved registration file, in a folder of its own in the user's application data folder;
        /// the folder is made when missing. Empty when it cannot be made.
        /// </summary>
        public static string PrefsRegFullPath
        {
            get
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppID);
                try
                {
                    Directory.CreateDirectory(folder);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
                return Path.Combine(folder, "RegInfo.xml");
            }
        }

        /// <summary>
        /// Where FrmContact posts a comment
        /// </summary>
        public static string UrlQuickComment => ConfigurationManager.AppSettings["UrlQuickComment"];

        /// <summary>
        /// The RSS feed whose first item names the latest version
        /// </summary>
        public static Uri UrlEVRELIACurVersion => AppSettingUri("UrlEVRELIACurVersion");

        public static Uri UrlSRS1HomePage => AppSettingUri("UrlSRS1HomePage");

        public static Uri UrlEVRELIAHomePage => AppSettingUri("UrlEVRELIAHomePage");

        private static Uri AppSettingUri(string key)
        {
            return new Uri(ConfigurationManager.AppSettings[key]);
        }
    }
}
