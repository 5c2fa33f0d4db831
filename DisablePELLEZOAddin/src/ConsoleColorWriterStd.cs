using System;

namespace DisablePELLEZOAddin
{
    /// <summary>
    /// Outputs colored text to a console window on a Windows OS
    /// </summary>
    class ConsoleColorWriterStd : IConsoleColorWriter
    {
        /// <summary>
        /// The previous color is restored in finally, so an exception while writing does not leave
        /// the console in the new color.
        /// </summary>
        public void ConsoleColorWrite(string msg, ConsoleColor color)
        {
            ConsoleColor curcolor = Console.ForegroundColor;
            try
            {
                Console.ForegroundColor = color;
                Console.WriteLine(msg);
            }
            finally
            {
                Console.ForegroundColor = curcolor;
            }
        }
    }
}
