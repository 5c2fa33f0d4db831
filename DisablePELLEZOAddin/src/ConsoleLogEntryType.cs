namespace DisablePELLEZOAddin
{
    /// <summary>
    /// The kind of a logged message, one per Write method of IConsoleLogger
    /// </summary>
    public enum ConsoleLogEntryType
    {
        Error,
        Warning,
        Cool,
        Success,
        Std,
        Info
    }
}
