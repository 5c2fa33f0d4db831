/*
 * Gathers system helpers: finding the EVRELIA install folder, extracting embedded files, starting
 * a file and showing HTML in a browser control.
 */
namespace ConvertToEVRELIA270.Interfaces
{
    public interface ISysUtil
    {
        string ErrMsg { get;  }
        ISimpleLogger Logger { get; }

        string GetEVRELIAInstallDir();
        bool WriteEmbeddedFileToDisk(string embeddedFilename, string outputFilename);

        bool ProcessStartFile(string fn);

        bool OpenLocalHtmlInBrowserControl(string fn);

        bool OpenHtmlStringInBrowserControl(string htmlToDisplay);

        string GetEmbeddedFileText(string embeddedFilename);
    }
}
