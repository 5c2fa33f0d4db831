/*
 * Lists each Office version under HKCU\Software\Microsoft\Office that has the program's subkey and
 * keeps that key open for writing. When asked, it also gathers the add-in's entries under each
 * version's Options and Add-in Manager keys. Each entry goes into both the per-version dictionary
 * and the flat list. FindAllAddinRootRegKeys must run first, because RemoveAllKeysNow only deletes
 * what it recorded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;

namespace DisablePELLEZOAddin
{
    /// <summary>
    /// Finds each installed version of an Office program under HKCU\Software\Microsoft\Office and,
    /// when asked, the add-in's entries under each version's Options and Add-in Manager keys.
    /// </summary>
    class OfficeAddinRegKeyFinder : IOfficeAddinRegKeyFinder
    {
        public OfficeAddinRegKeyFinder(string officeAppName, List<string> lstAddinPiecesToLookFor, IConsoleLogger logger)
        {
            OfficeAppName = officeAppName;
            LstAddinPiecesToLookFor = lstAddinPiecesToLookFor;
            Logger = logger;
        }

        /// <summary>
        /// Keyed by version text such as 16.0; every found version gets a list, even an empty one.
        /// </summary>
        public Dictionary<string, List<IRegKeyToClean>> DicKeysToDelPerVersion { get; } = new Dictionary<string, List<IRegKeyToClean>>();

        /// <summary>
        /// These keys stay open; the finder does not dispose them.
        /// </summary>
        public Dictionary<string, RegistryKey> DicAppVersionRegRootKeys { get; } = new Dictionary<string, RegistryKey>();

        /// <summary>
        /// The same entries as the per-version lists, in one list.
        /// </summary>
        public List<IRegKeyToClean> LstAllRegKeysToClean { get; } = new List<IRegKeyToClean>();

        public string OfficeAppName { get; private set; }

        public List<string> LstAddinPiecesToLookFor { get; private set; }

        public string ErrMsg { get; private set; } = string.Empty;

        public IConsoleLogger Logger { get; private set; }

        public bool FindAllAddinRootRegKeys(bool lookForExistingPELLEZOAddinEntries)
        {
            try
            {
                // Only the Office key is disposed here; the version keys opened from it live on in
                // the dictionary.
                using (RegistryKey officeKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office"))
                {
                    if (officeKey == null)
                    {
                        Logger.WriteInfo("No Microsoft Office entries found in registry", isVerbose: true);
                        // No Office key counts as success with nothing found.
                        return true;
                    }

                    // version keys are numbers such as 16.0; others, such as Common, are skipped
                    foreach (string version in officeKey.GetSubKeyNames())
                    {
                        // Parsed with the invariant culture, so 16.0 passes and Common does not; a
                        // version without the program's subkey also yields null and is skipped.
                        RegistryKey rootKey = double.TryParse(version, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? officeKey.OpenSubKey(version + "\\" + OfficeAppName, writable: true) : null;
                        if (rootKey == null)
                        {
                            continue;
                        }

                        Logger.WriteInfo("Found " + OfficeAppName + " version " + version + " [" + rootKey.Name + "]");
                        DicAppVersionRegRootKeys[version] = rootKey;
                        DicKeysToDelPerVersion[version] = new List<IRegKeyToClean>();
                        if (lookForExistingPELLEZOAddinEntries)
                        {
                            // The keys are opened writable because the entries found are deleted
                            // through them; a missing key arrives as null and is ignored.
                            FindAddinEntries(version, rootKey.OpenSubKey("Options", writable: true), isOpenValues: true);
                            FindAddinEntries(version, rootKey.OpenSubKey("Add-in Manager", writable: true), isOpenValues: false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Versions and entries found before the exception stay recorded.
                ErrMsg = "Could not read " + OfficeAppName + " registry entries - " + ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Under Options the add-in is named in the data of an OPEN value; under Add-in Manager
        /// in a value's name.
        /// </summary>
        private void FindAddinEntries(string version, RegistryKey key, bool isOpenValues)
        {
            if (key == null)
            {
                return;
            }

            foreach (string valueName in key.GetValueNames())
            {
                string textToSearch = valueName;
                if (isOpenValues)
                {
                    // Only values that GetOpenNumber accepts have their data searched; other
                    // Options values get empty text, and a null value converts to empty.
                    textToSearch = RegKeyToClean.GetOpenNumber(valueName) >= 0 ? Convert.ToString(key.GetValue(valueName)) : string.Empty;
                }

                // Ordinal, case-sensitive match; any one piece is enough.
                if (LstAddinPiecesToLookFor.Any(piece => textToSearch.Contains(piece)))
                {
                    var keyToClean = new RegKeyToClean(version, key, valueName, Logger);
                    DicKeysToDelPerVersion[version].Add(keyToClean);
                    LstAllRegKeysToClean.Add(keyToClean);
                    Logger.WriteStd("Found PELLEZO Add-in registry entry [" + key.Name + "|" + valueName + "] = " + Convert.ToString(key.GetValue(valueName)));
                }
            }
        }

        public bool RemoveAllKeysNow()
        {
            foreach (List<IRegKeyToClean> keysToClean in DicKeysToDelPerVersion.Values)
            {
                // the highest OPEN number goes first, so that moving later OPEN values down never
                // moves an entry that is still to be removed
                foreach (IRegKeyToClean keyToClean in keysToClean.OrderByDescending(k => RegKeyToClean.GetOpenNumber(k.Key)))
                {
                    // The first failure stops the whole run; removals already done stay done and
                    // later entries are left.
                    if (!keyToClean.RemoveNow())
                    {
                        ErrMsg = keyToClean.ErrMsg;
                        return false;
                    }

                    Logger.WriteInfo("Removed [" + keyToClean.RegKey.Name + "|" + keyToClean.Key + "] for version " + keyToClean.OfficeVersion);
                    if (keyToClean.AddinOrderResetInfo.Length > 0)
                    {
                        Logger.WriteInfo(keyToClean.AddinOrderResetInfo, isVerbose: true);
                    }
                }
            }

            return true;
        }
    }
}
