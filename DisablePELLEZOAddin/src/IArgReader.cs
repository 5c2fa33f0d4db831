/*
 * Turns command-line switches into boolean flags, and supplies help text and an argument-list
 * description for display.
 */
namespace DisablePELLEZOAddin
{
    public interface IArgReader
    {
        bool Help { get; set; }
        bool Info { get; set; }
        bool Verbose { get; set; }
        bool Log { get; set; }
        bool Menu { get; set; }
        bool DisableAddin { get; set; }
        bool Silent { get; set; }
        bool Quiet { get; set; }
        bool EnableAddin { get; set; }
        bool ReadArgs(string[] args);
        IConsoleLogger ConsoleLogger { get; set; }
        /// <summary>
        /// The int? return type lets an implementation return null as distinct from any number.
        /// </summary>
        int? ReadArgsWithValidateAndPrompts(string[] args);
        string GetArgumentListDesc();
        string GetHelpMsg();
    }
}
