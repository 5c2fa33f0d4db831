/*
 * Builds the object graph once: a single console logger wrapping a colour writer is made first and
 * passed to every component that writes output. The same key finder, path finder and certificate
 * installer instances go both to the AddinAdder and to the AddinManager, and the properties keep
 * them after the call.
 */
namespace DisablePELLEZOAddin
{
    class CompositionRoot
    {

        public IAddinManager GetStdAddinManager()
        {
            var cWriter = new ConsoleColorWriterStd();
            // default to console output initially
            CLogger = new ConsoleLoggerStd(cWriter);
            // ArgReader later sets IsVerbose, IsSilent and IsLogToFile on this shared logger,
            // which changes output for every component built here.
            ArgReader = new ArgReader(CLogger);
            Interaction = new InteractionStd();
            KeyFinder = new OfficeAddinRegKeyFinder(Global.CApp, Global.CPiecesToFind, CLogger);
            EVRELIAFinder = new PELLEZOAddinPathFinder(CLogger);
            DCertInstaller = new CertInstaller(CLogger);
            AddinEnabler = new AddinAdder(KeyFinder, EVRELIAFinder, DCertInstaller, CLogger);
            VBSMenuCleaner = new EvreliaVbsMenuCleaner(CLogger);
            return new AddinManager(ArgReader, CLogger, Interaction, KeyFinder, AddinEnabler, EVRELIAFinder, VBSMenuCleaner, DCertInstaller);
        }

        public IArgReader ArgReader { get; set; }

        public IConsoleLogger CLogger { get; set; }

        public IInteraction Interaction { get; set; }

        public IOfficeAddinRegKeyFinder KeyFinder { get; set; }

        public IAddinAdder AddinEnabler { get; set; }

        public IDCFCAddinPathFinder EVRELIAFinder { get; set; }

        public IEvreliaVbsMenuCleaner VBSMenuCleaner { get; set; }

        public ICertInstaller DCertInstaller { get; set; }
    }
}
