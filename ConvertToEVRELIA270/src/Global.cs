/*
 * Holds app-wide constants (display names and Excel file-extension lists grouped by external-link
 * support and pre- or post-2007 format) plus localized string lookup. Every lookup goes through
 * one lazily created resource manager, falling back to the key when a lookup throws.
 */
using System.Linq;
using System.Resources;
using System.Text;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;

namespace ConvertToEVRELIA270
{
    class Global
    {
        public static string AppNameShort = "EVRELIAWorobookRepairUtil";
        public static string AppName = "Data Curve Fit Creator Add-in Workbook Repair Utility";

        public static readonly string[] CExcelExtLinksNotEnabledExt = { ".xml", ".prn", ".txt", ".csv", ".dif", ".slk", ".ods" };
        public static readonly string[] CExcelExtLinksEnabledPost2007 = { ".xlam", ".xlsm", ".xltm", ".xlsb", ".xlsx", ".xltx", ".xlsx" };
        public static readonly string[] CExcelExtLinksEnabledPre2007Ext = { ".xla", ".xls", ".xlt", ".xlw", ".xlr" };

        public static string[] ExcelExtLinksEnabledAll
        {
            get
            {
                // Builds a new array on each read: pre-2007 extensions first, then post-2007.
                List<string> exts = new List<string>();
                exts.AddRange(CExcelExtLinksEnabledPre2007Ext);
                exts.AddRange(CExcelExtLinksEnabledPost2007);
                return exts.ToArray();
            }
        }

        // Helper function that return string for key
        public static string GetString(string key)
        {
            // Starting from the key means a thrown lookup returns the key itself, but a key absent
            // from found resources makes the resource manager return null.
            string str = key;
            try
            {
                str = RM.GetString(key);
            }
            catch
            {
            }
            return str;
        }

        // Returns assembly resource manager, creating it if it has not been instantiated
        static ResourceManager _rm = null;
        public static ResourceManager RM
        {
            get
            {
                // Created on first access and reused by all later lookups.
                if (_rm == null)
                {
                    _rm = new System.Resources.ResourceManager("ConvertToEVRELIA270.strings",
                        Assembly.GetExecutingAssembly());
                }
                return _rm;
            }
        }
    }
}
