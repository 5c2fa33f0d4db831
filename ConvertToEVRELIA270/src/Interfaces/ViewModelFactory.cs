namespace ConvertToEVRELIA270.Interfaces
{
    /// <summary>
    /// Joins the program's parts: the view model gets the real classes behind each interface.
    /// </summary>
    static class ViewModelFactory
    {
        public static VM GetViewModelStd()
        {
            // A missing or unreadable preference file leaves the defaults.
            var prefs = new Prefs();
            prefs.ReadPrefs();

            var logger = new SimpleLogger();
            return new VM(prefs, logger, new SimpleBackup(), new SysUtil(logger), new InteractionStd(), new FileSearcher());
        }
    }
}
