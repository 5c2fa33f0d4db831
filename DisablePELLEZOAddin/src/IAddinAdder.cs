namespace DisablePELLEZOAddin
{
    /// <summary>
    /// Registers the add-in with each installed Excel version.
    /// </summary>
    internal interface IAddinAdder
    {
        /// <summary>
        /// True on success, false on error, null when no Excel version was found.
        /// </summary>
        bool? AddAddinNow();
    }
}
