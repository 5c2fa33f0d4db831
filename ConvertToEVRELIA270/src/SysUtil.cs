using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using ConvertToEVRELIA270.Interfaces;
using Microsoft.Win32;

namespace ConvertToEVRELIA270
{
    /// <summary>
    /// What the program asks of the computer: where Excel has the add-in installed, opening files
    /// with their own program, and the files embedded in the program, such as the help page.
    /// </summary>
    public class SysUtil : ISysUtil
    {
        /// <summary>
        /// The add-in file's name without its extension (.xla or .xlam), as Excel's add-in entries
        /// hold it.
        /// </summary>
        public static readonly string CAddinFilenameWithoutExt = "Data_Curve_Fit_Creator";

        public SysUtil(ISimpleLogger logger)
        {
            Logger = logger;
            ErrMsg = string.Empty;
        }

        #region ISysUtil Members

        public string ErrMsg { get; private set; }

        public ISimpleLogger Logger { get; private set; }

        /// <summary>
        /// The add-in file's full path from the first OPEN, OPEN1, ... value under
        /// HKCU\Software\Microsoft\Office\&lt;version&gt;\Excel\Options that names it, the newest
        /// Excel version first, without its quotes. Empty when no Excel version has the add-in.
        /// </summary>
        public string GetEVRELIAInstallDir()
        {
            ErrMsg = string.Empty;
            try
            {
                using (RegistryKey officeKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office"))
                {
                    if (officeKey == null)
                    {
                        return string.Empty;
                    }

                    // Version keys such as "16.0" and "15.0"; other keys, such as "Common", are skipped.
                    double version;
                    var versions = officeKey.GetSubKeyNames()
                        .Where(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out version))
                        .OrderByDescending(v => double.Parse(v, CultureInfo.InvariantCulture));
                    foreach (string ver in versions)
                    {
                        using (RegistryKey optionsKey = officeKey.OpenSubKey(ver + @"\Excel\Options"))
                        {
                            if (optionsKey == null)
                            {
                                continue;
                            }

                            foreach (string name in optionsKey.GetValueNames().Where(n => Regex.IsMatch(n, "^OPEN[0-9]*$", RegexOptions.IgnoreCase)))
                            {
                                string path = (optionsKey.GetValue(name) as string ?? string.Empty).Replace("\"", "").Trim();
                                if (path.IndexOf(CAddinFilenameWithoutExt, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                {
                                    Logger.LogVerbose("Add-in found in Excel " + ver + " entry [" + name + "]: [" + path + "].");
                                    return path;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrMsg = "Unable to read Excel's add-in entries from the registry: " + ex.Message;
                Logger.LogError(ErrMsg);
            }

            return string.Empty;
        }

        public bool WriteEmbeddedFileToDisk(string embeddedFilename, string outputFilename)
        {
            try
            {
                using (Stream embedded = GetEmbeddedFileStream(embeddedFilename))
                {
                    if (embedded == null)
                    {
                        return false;
                    }

                    using (Stream output = File.Create(outputFilename))
                    {
                        embedded.CopyTo(output);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrMsg = "Unable to write [" + outputFilename + "]: " + ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens a file or folder with the program Windows has for it.
        /// </summary>
        public bool ProcessStartFile(string fn)
        {
            ErrMsg = string.Empty;
            try
            {
                Process.Start(fn);
            }
            catch (Exception ex)
            {
                ErrMsg = "Unable to open [" + fn + "]: " + ex.Message;
                return false;
            }

            return true;
        }

        public bool OpenLocalHtmlInBrowserControl(string fn)
        {
            return ShowInBrowserControl(browser => browser.Navigate(new Uri(Path.GetFullPath(fn))));
        }

        public bool OpenHtmlStringInBrowserControl(string htmlToDisplay)
        {
            return ShowInBrowserControl(browser => browser.NavigateToString(htmlToDisplay));
        }

        /// <summary>
        /// The text of a file embedded in the program, such as "Help.html"; null when it is not there.
        /// </summary>
        public string GetEmbeddedFileText(string embeddedFilename)
        {
            using (Stream embedded = GetEmbeddedFileStream(embeddedFilename))
            {
                if (embedded == null)
                {
                    return null;
                }

                using (var reader = new StreamReader(embedded))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        #endregion

        #region Private methods

        private Stream GetEmbeddedFileStream(string embeddedFilename)
        {
            ErrMsg = string.Empty;
            Assembly asm = Assembly.GetExecutingAssembly();
            string resName = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + embeddedFilename, StringComparison.InvariantCultureIgnoreCase));
            if (resName == null)
            {
                ErrMsg = "File [" + embeddedFilename + "] is not embedded in the program.";
                return null;
            }

            return asm.GetManifestResourceStream(resName);
        }

        /// <summary>
        /// Shows a page in a window of its own that holds a browser control.
        /// </summary>
        private bool ShowInBrowserControl(Action<WebBrowser> navigate)
        {
            ErrMsg = string.Empty;
            try
            {
                var browser = new WebBrowser();
                var win = new Window { Title = Global.AppName, Width = 640, Height = 480, Content = browser };
                navigate(browser);
                win.Show();
            }
            catch (Exception ex)
            {
                ErrMsg = "Unable to show the page: " + ex.Message;
                return false;
            }

            return true;
        }

        #endregion
    }
}
