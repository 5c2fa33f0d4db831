using System;
using DalsaRex;

namespace DalsaRexExample
{
    /// <summary>
    /// Does the add-in's part with DalsaRex, which in Excel creates EVRELIAGenUtil through COM: creates
    /// it, calls through IDCFCAGenUtil the one method the argument names, and prints GetVersion.
    /// The support site's addresses are in App.config.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            IDCFCAGenUtil genUtil = new EVRELIAGenUtil();
            switch (args.Length == 1 ? args[0] : string.Empty)
            {
                case "SendComment":
                    genUtil.SendComment();
                    break;
                case "CheckForUpdates":
                    genUtil.CheckForUpdates();
                    break;
                case "GetVersion":
                    break;
                default:
                    Console.WriteLine("Usage: DalsaRexExample SendComment|CheckForUpdates|GetVersion");
                    return 1;
            }

            Console.WriteLine(genUtil.GetVersion());
            return 0;
        }
    }
}
