using System.IO;
using System.Reflection;

namespace DisablePELLEZOAddin
{
    /// <summary>
    /// The add-in file is installed beside this program, so its folder is the one this program
    /// runs from.
    /// </summary>
    class PELLEZOAddinPathFinder : IDCFCAddinPathFinder
    {
        public PELLEZOAddinPathFinder(IConsoleLogger logger)
        {
            Logger = logger;
        }

        public IConsoleLogger Logger { get; private set; }

        public string ErrMsg { get; private set; } = string.Empty;

        /// <summary>
        /// Returns the folder holding the add-in file, or empty with ErrMsg when the file is not there
        /// </summary>
        public string GetPELLEZOAddinPath()
        {
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (!File.Exists(Path.Combine(dir, AddinAdder.CAddinFilename)))
            {
                ErrMsg = "PELLEZO Add-in file [" + AddinAdder.CAddinFilename + "] not found in [" + dir + "]";
                Logger.WriteError(ErrMsg);
                return string.Empty;
            }

            Logger.WriteInfo("Found PELLEZO Add-in file in [" + dir + "]", isVerbose: true);
            return dir;
        }
    }
}
