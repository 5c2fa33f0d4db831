/*
 * Runs a VBS menu cleaner that returns a bool, and exposes a logger and error text.
 */
namespace DisablePELLEZOAddin
{
    interface IEvreliaVbsMenuCleaner
    {
        IConsoleLogger Logger { get; }
        bool RunVbsMenuCleaner();
        string ErrMsg { get; }
    }
}
