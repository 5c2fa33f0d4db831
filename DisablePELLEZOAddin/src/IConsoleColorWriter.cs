/*
 * Writes a message to the console in a chosen ConsoleColor.
 */
using System;

namespace DisablePELLEZOAddin
{
    public interface IConsoleColorWriter
    {
        void ConsoleColorWrite(string msg, ConsoleColor color);
    }
}
