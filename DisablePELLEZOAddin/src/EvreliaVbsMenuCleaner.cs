/*
 * Copies the VBScript that is embedded in the assembly to the temp folder, runs it with
 * cscript.exe in a hidden window and logs whatever it prints. An exit code of zero counts as
 * success. Any other exit code, or any exception while extracting or starting the script, leaves a
 * message in ErrMsg and returns false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DisablePELLEZOAddin
{
    /// <summary>
    /// Runs the VBScript embedded in this assembly through Windows Script Host (cscript.exe); the
    /// script opens Excel and deletes the add-in's stray menu and command bar controls.
    /// </summary>
    class EvreliaVbsMenuCleaner : IEvreliaVbsMenuCleaner
    {
        const string CScriptName = "CleanEvreliaMenus.vbs";

        public EvreliaVbsMenuCleaner(IConsoleLogger logger)
        {
            Logger = logger;
        }

        public IConsoleLogger Logger { get; private set; }

        /// <summary>
        /// Empty until a run fails; a later successful run does not clear it.
        /// </summary>
        public string ErrMsg { get; private set; } = string.Empty;

        public bool RunVbsMenuCleaner()
        {
            try
            {
                // write the script to the temp folder where cscript can read it
                string scriptFn = Path.Combine(Path.GetTempPath(), CScriptName);
                Assembly asm = Assembly.GetExecutingAssembly();
                // Matched by suffix, ignoring case; First throws if no resource matches, and the
                // catch below turns that into ErrMsg.
                string resourceName = asm.GetManifestResourceNames().First(r => r.EndsWith(CScriptName, StringComparison.InvariantCultureIgnoreCase));
                // File.Create replaces a script left from an earlier run.
                using (Stream stream = asm.GetManifestResourceStream(resourceName))
                using (FileStream file = File.Create(scriptFn))
                {
                    stream.CopyTo(file);
                }

                Logger.WriteInfo("Running menu cleaning script [" + scriptFn + "] with cscript.exe...", isVerbose: true);
                // //NoLogo keeps the cscript banner out of the captured output.
                var startInfo = new ProcessStartInfo("cscript.exe", "//NoLogo " + scriptFn.PutInQuotes())
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                };
                using (Process process = Process.Start(startInfo))
                {
                    // Output is read to the end before waiting, so a script that fills the pipe
                    // cannot block both processes.
                    string output = process.StandardOutput.ReadToEnd().Trim();
                    process.WaitForExit();
                    if (output.Length > 0)
                    {
                        Logger.WriteInfo(output);
                    }

                    if (process.ExitCode == 0)
                    {
                        return true;
                    }

                    ErrMsg = "Menu cleaning script ended with exit code " + process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                ErrMsg = "Could not run menu cleaning script with cscript.exe - " + ex.Message;
            }

            return false;
        }
    }
}
