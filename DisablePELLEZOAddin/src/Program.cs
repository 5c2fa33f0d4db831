using System;

namespace DisablePELLEZOAddin
{
    /// <summary>
    /// Starts the add-in manager; the value RunTasks returns is the process exit code.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            var root = new CompositionRoot();
            IAddinManager manager = root.GetStdAddinManager();
            return manager.RunTasks(args);
        }
    }
}
