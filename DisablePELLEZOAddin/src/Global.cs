using System.Collections.Generic;
using System.IO;

namespace DisablePELLEZOAddin
{
    /// <summary>
    /// Names shared by the registry finder and the adder.
    /// </summary>
    static class Global
    {
        /// <summary>
        /// The Office program whose registry entries are managed
        /// </summary>
        public const string CApp = "Excel";

        /// <summary>
        /// Parts of a registry entry that mark it as the PELLEZO Add-in's; the file name without its
        /// extension matches both the .xla and the .xlam
        /// </summary>
        public static readonly List<string> CPiecesToFind = new List<string> { Path.GetFileNameWithoutExtension(AddinAdder.CAddinFilename) };
    }
}
