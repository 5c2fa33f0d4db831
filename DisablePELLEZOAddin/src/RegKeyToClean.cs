using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace DisablePELLEZOAddin
{
    /// <summary>
    /// One PELLEZO Add-in registry value found under an Excel version: an OPEN, OPEN1, ... value
    /// under Options, or a value under Add-in Manager.
    /// </summary>
    class RegKeyToClean : IRegKeyToClean
    {
        public RegKeyToClean(string officeVersion, RegistryKey regKey, string key, IConsoleLogger logger)
        {
            OfficeVersion = officeVersion;
            RegKey = regKey;
            Key = key;
            Logger = logger;
        }

        public string OfficeVersion { get; set; }

        /// <summary>
        /// The key holding the value, opened writable
        /// </summary>
        public RegistryKey RegKey { get; set; }

        /// <summary>
        /// The name of the value to remove
        /// </summary>
        public string Key { get; set; }

        public string ErrMsg { get; private set; } = string.Empty;

        public bool? IsRemoved { get; set; }

        /// <summary>
        /// Which later OPEN values were moved down to fill the gap left by the removal
        /// </summary>
        public string AddinOrderResetInfo { get; private set; } = string.Empty;

        public IConsoleLogger Logger { get; private set; }

        /// <summary>
        /// The number of an OPEN value name: 0 for OPEN, n for OPENn, -1 for any other name
        /// </summary>
        public static int GetOpenNumber(string valueName)
        {
            Match m = Regex.Match(valueName, "^OPEN([0-9]*)$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                return -1;
            }

            return m.Groups[1].Value.Length == 0 ? 0 : int.Parse(m.Groups[1].Value);
        }

        private static string GetOpenName(int number)
        {
            return "OPEN" + (number > 0 ? number.ToString() : "");
        }

        /// <summary>
        /// Removes the value. Excel stops reading OPEN values at the first missing number, so the
        /// OPEN values after a removed one are each moved down by one.
        /// </summary>
        public bool RemoveNow()
        {
            try
            {
                RegKey.DeleteValue(Key);
                int openNumber = GetOpenNumber(Key);
                if (openNumber >= 0)
                {
                    var moved = new List<string>();
                    for (int next = openNumber + 1; RegKey.GetValue(GetOpenName(next)) != null; next++)
                    {
                        string nextName = GetOpenName(next);
                        RegKey.SetValue(GetOpenName(next - 1), RegKey.GetValue(nextName), RegKey.GetValueKind(nextName));
                        RegKey.DeleteValue(nextName);
                        moved.Add(nextName + " -> " + GetOpenName(next - 1));
                    }

                    if (moved.Count > 0)
                    {
                        AddinOrderResetInfo = "Moved down add-in entries of version " + OfficeVersion + ": " + string.Join(", ", moved);
                    }
                }

                IsRemoved = true;
            }
            catch (Exception ex)
            {
                ErrMsg = "Could not remove [" + RegKey.Name + "|" + Key + "] - " + ex.Message;
                IsRemoved = false;
            }

            return IsRemoved.Value;
        }
    }
}
