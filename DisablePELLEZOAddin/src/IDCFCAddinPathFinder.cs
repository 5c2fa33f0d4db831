/*
 * Returns the PELLEZO add-in path as a string, with an error message.
 */
namespace DisablePELLEZOAddin
{
    internal interface IDCFCAddinPathFinder
    {
        string GetPELLEZOAddinPath();
        string ErrMsg { get; }
    }
}
