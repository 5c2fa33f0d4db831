/*
 * Defines the object that runs the tool. Every collaborator is a settable property, so a caller
 * can plug in any implementation before calling RunTasks with the command-line arguments.
 */
namespace DisablePELLEZOAddin
{
    using Microsoft.Win32;
    using System.Windows.Forms;

    internal interface IAddinManager
    {
        IArgReader ArgReader { get; set; }
        IConsoleLogger CLogger { get; set; }
        IInteraction Interaction { get; set; }
        IOfficeAddinRegKeyFinder KeyFinder { get; set; }
        IAddinAdder AddinEnabler { get; set; }
        IDCFCAddinPathFinder EVRELIAPathFinder { get; set; }
        IEvreliaVbsMenuCleaner VBSMenuCleaner { get; set; }
        ICertInstaller DCertInstaller { get; set; }
        int RunTasks(string[] args);
    }
}
