using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;

namespace DisablePELLEZOAddin
{
    /// <summary>
    /// Registers the add-in path under each Excel version's Options key as an OPEN, OPEN1, OPEN2...
    /// value, then installs the publisher certificate. The same OPEN name is reused when an entry
    /// already points at the add-in, so running it twice does not add a duplicate.
    /// </summary>
    class AddinAdder : IAddinAdder
    {
        public const string CAddinFilename = "Data_Curve_Fit_Creator.xlam";

        public AddinAdder(IOfficeAddinRegKeyFinder keyFinder, IDCFCAddinPathFinder pathFinder, ICertInstaller cert, IConsoleLogger logger)
        {
            KeyFinder = keyFinder;
            PathFinder = pathFinder;
            Logger = logger;
            DCertInstaller = cert;
        }

        /// <summary>
        /// Calculates the dir part of the full path of the installed PELLEZO add-in
        /// </summary>
        private string _addinDir = string.Empty;

        /// <summary>
        /// Lazily asks the path finder once. An empty result is not cached, so each later read asks
        /// again until a non-empty path comes back. Stays empty when no path finder was given.
        /// </summary>
        public string AddinDir
        {
            get
            {
                if (string.IsNullOrEmpty(_addinDir) && PathFinder != null)
                {
                    _addinDir = PathFinder.GetPELLEZOAddinPath();
                }
                return _addinDir;
            }
        }

        /// <summary>
        /// Empty whenever the directory is empty, so callers can treat an empty string as "no
        /// add-in found" and never get a bare file name.
        /// </summary>
        public string AddinPathAndName
        {
            get
            {
                string path = AddinDir;
                if (string.IsNullOrEmpty(path))
                {
                    return string.Empty;
                }
                return Path.Combine(path, CAddinFilename);
            }
        }

        /// <summary>
        /// Adds PELLEZO Add-in and returns true on success, false on error, null on no found Excel versions
        /// </summary>
        public bool? AddAddinNow()
        {
            // Three outcomes: null when no Excel versions are known, false on any registry or
            // certificate failure, true only when every version was written and the certificate
            // was installed. A failure for one version is logged and the loop moves on to the next
            // version.
            Logger.WriteStd("Starting process of enabling PELLEZO Add-in with Excel...", doAddLineFirst: true);
            // ensure we have a valalid PELLEZO add-in path
            if (string.IsNullOrEmpty(AddinPathAndName))
            {
                Logger.WriteError("PELLEZO Addin path not set");
                return false;
            }

            Logger.WriteInfo("PELLEZO Addin path is " + AddinPathAndName, doAddLineFirst: true);

            // first find the Excel roots
            if (KeyFinder.DicAppVersionRegRootKeys.Keys.Count == 0)
            {
                Logger.WriteWarning($"No versions of Excel seem to be installed");
                return null;
            }
            else
            {
                Logger.WriteInfo($"Number of versions of Excel detected: {KeyFinder.DicAppVersionRegRootKeys.Keys.Count}", doAddLineFirst: true);
            }

            bool isErrorFound = false;

            // do for each Office version
            foreach (KeyValuePair<string, RegistryKey> kvp in KeyFinder.DicAppVersionRegRootKeys)
            {
                string version = kvp.Key;
                RegistryKey rootKey = kvp.Value;
                // A version with no root key counts as an error but does not stop the other
                // versions.
                if (rootKey == null)
                {
                    Logger.WriteError("Could not find registry key for version " + version);
                    isErrorFound = true;
                    continue;
                }

                // get Options subkey which may be null so then you may need to create subkey
                RegistryKey optionsKey = null;
                try
                {
                    // Options is matched ignoring case because registry names are
                    // case-insensitive. When it is missing, optionsKey stays null and the key is
                    // created below.
                    foreach (string subkeyName in rootKey.GetSubKeyNames())
                    {
                        if (string.Compare(subkeyName, "Options", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            try
                            {
                                optionsKey = rootKey.OpenSubKey(subkeyName, writable: true);
                                if (optionsKey == null)
                                {
                                    Logger.WriteError("Could not open Options subkey names of current office registry key [" + rootKey.Name + "]");
                                    isErrorFound = true;
                                    // This continue only moves on to the next subkey name, not the
                                    // next version, so a failed open falls through to CreateSubKey
                                    // below.
                                    continue;
                                }
                            }
                            catch(Exception ex1)
                            {
                                Logger.WriteError("Could not get subkey names of current office registry key [" + rootKey.Name + "] - " + ex1.Message, doAddLineFirst: true);
                                isErrorFound = true;
                                continue;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteError("Could not get subkeys of current office registry key [" + rootKey.Name + "]" + " - " + ex.Message);
                    isErrorFound = true;
                    continue;
                }

                if (optionsKey == null)
                {
                    try
                    {
                        // CreateSubKey also opens an existing key, so this is a second chance when
                        // OpenSubKey above returned null.
                        optionsKey = rootKey.CreateSubKey("Options", RegistryKeyPermissionCheck.ReadWriteSubTree);
                        if (optionsKey == null)
                        {
                            Logger.WriteError("Failed to create Options subkey for current office registry key [" + rootKey.Name + "]");
                            isErrorFound = true;
                            continue;
                        }
                    }
                    catch(Exception ex1)
                    {
                        Logger.WriteError("Failed to create Options subkey for current office registry key [" + rootKey.Name + "] - " + ex1.Message);
                        isErrorFound = true;
                        continue;
                    }
                }

                // get existing value names under Options key
                string[] valueNames = null;
                try
                {
                    valueNames = optionsKey.GetValueNames();
                }
                catch(Exception ex)
                {
                    Logger.WriteError("Could not read value names for registry key [" + rootKey.Name + "] for version " + version + ".  Exception=[" + ex.Message + "].");
                    isErrorFound = true;
                    optionsKey.Dispose();
                    continue;
                }

                if (valueNames == null)
                {
                    Logger.WriteError("Failed to read value names for registry key [" + rootKey.Name + "] for version " + version + ".");
                    isErrorFound = true;
                    optionsKey.Dispose();
                    continue;
                }

                // add key names in list below from "OPEN", "OPEN1", "OPEN2", ..., so that we can see which are expected to be new names, "OPEN<x>"
                List<string> keySeqNumberList = new List<string>();
                // Builds the run of OPEN names that already exist, with no gaps, ending at the
                // first unused one. For example, with OPEN and OPEN1 present the loop adds OPEN,
                // OPEN1 and OPEN2 and leaves keyName as OPEN2. A gap stops the scan, so OPEN3 is
                // not looked at when OPEN2 is missing.
                int i = -1;
                string keyName = string.Empty;
                do
                {
                    i++;
                    string seqNumber = (i > 0) ? i.ToString().Trim() : "";
                    keyName = "OPEN" + seqNumber;
                    keySeqNumberList.Add(keyName);
                }
                while (new List<string>(valueNames).Contains(keyName));
                // remove the last one that isn't really there because of the while loop!
                keySeqNumberList.Remove(keyName);

                // see if we have an existing entry, from a prior Add-in install usually, that is already there, and if we do, we will use that sequence number to effectively overwrite that prior entry, 
                // else will have to find and new sequence number for a new entry
                bool isFoundExistingEVRELIAEntry = false;
                // The whole list is scanned without stopping, so when several entries match, the
                // last matching OPEN name is the one overwritten. Non-string values, and any read
                // that throws, leave curKey empty, which matches no piece.
                for(int kCount = 0; kCount < keySeqNumberList.Count; kCount++)
                {
                    string curKey = string.Empty;
                    try
                    {
                        // lets only search string registry entries
                        if (optionsKey.GetValueKind(keySeqNumberList[kCount]) == RegistryValueKind.String)
                        {
                            // then we have to cast as string 
                            curKey = (string)optionsKey.GetValue(keySeqNumberList[kCount]);
                        }
                    }
                    catch { } // ignore an errors

                    foreach (string s in Global.CPiecesToFind)
                    {
                        if (curKey.Contains(s))
                        {
                            // then we have likely found an existing PELLEZO Addin registry entry we can use.
                            isFoundExistingEVRELIAEntry = true;
                            keyName = keySeqNumberList[kCount];
                            break;
                        }
                    }
                } // for(int kCount = 0; kCount < keySeqNumberList.Count; kCount++)

                if (isFoundExistingEVRELIAEntry)
                {
                    Logger.WriteStd("Found existing registry entry with PELLEZO Add-in entry that will be upaded " + keyName, doAddLineFirst: true);
                }

                // create new OPEN<x> key name for registry
                try
                {
                    // the set will actually both add new value name or override existing one
                    optionsKey.SetValue(keyName, AddinPathAndName.PutInQuotes(), RegistryValueKind.String);
                    Logger.WriteSuccess("Set value names for registry key [" + optionsKey.Name + "|" + keyName.PutInQuotes() + "] for version " + version + ".", doAddLineFirst: true);
                }
                catch(Exception ex)
                {
                    Logger.WriteError("Could not set value names for registry key [" + rootKey.Name + "|" + keyName + "] for version " + version + ".  Exception=[" + ex.Message + "].", doAddLineFirst: true);
                    isErrorFound = true;
                    optionsKey.Dispose();
                    continue;
                }

                optionsKey.Dispose();
            } // for office versions

            // done for each office app version

            // now install digital cert
            bool isCertInstallGoodNow = DCertInstaller.InstallCert();
            if (isCertInstallGoodNow)
            {
                Logger.WriteSuccess("Added digital certificate to trusted list", doAddLineFirst: true);
            }

            // The certificate is installed even when some registry writes failed, and either kind
            // of failure makes the result false.
            return isErrorFound == false && isCertInstallGoodNow;

        }

        public IConsoleLogger Logger { get; private set; }
        public IOfficeAddinRegKeyFinder KeyFinder { get; private set; }
        public IDCFCAddinPathFinder PathFinder { get; private set; }
        public ICertInstaller DCertInstaller { get; private set; }
    }
}
