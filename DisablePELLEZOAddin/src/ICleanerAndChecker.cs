/*
 * Declares three contracts: one shows a simple message box, one finds Office add-in registry keys
 * per version and removes them, and one is a single registry key entry that can remove itself.
 */
using System.Collections.Generic;

namespace DisablePELLEZOAddin
{
    internal interface IInteraction
    {
        void MessageBoxSimple(string msg, bool isError);
    }

    internal interface IOfficeAddinRegKeyFinder
    {
        bool FindAllAddinRootRegKeys(bool lookForExistingPELLEZOAddinEntries);

        /// <summary>
        /// Keyed by a version string, each entry holds the list of keys to delete for that version.
        /// </summary>
        Dictionary<string, List<IRegKeyToClean>> DicKeysToDelPerVersion { get; }
        Dictionary<string, Microsoft.Win32.RegistryKey> DicAppVersionRegRootKeys { get; }

        bool RemoveAllKeysNow();
        List<IRegKeyToClean> LstAllRegKeysToClean { get; }

        string OfficeAppName { get; }
        List<string> LstAddinPiecesToLookFor { get; }
        string ErrMsg { get; }

        IConsoleLogger Logger { get; }
    }

    public interface IRegKeyToClean
    {
        string OfficeVersion { get; set; }
        Microsoft.Win32.RegistryKey RegKey { get; set; }
        string Key { get; set; }
        string ErrMsg { get; }
        /// <summary>
        /// Nullable, so an entry can hold null as well as true or false.
        /// </summary>
        bool? IsRemoved { get; set; }
        bool RemoveNow();
        string AddinOrderResetInfo{ get;}
        IConsoleLogger Logger { get; }
    }
}
