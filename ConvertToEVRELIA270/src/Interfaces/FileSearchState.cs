/*
 * Lists the stages of a file search; the first three members take the implicit values 0, 1 and 2.
 */
namespace ConvertToEVRELIA270.Interfaces
{
    public enum FileSearchState
    {
        NotStarted, 
        BusySearching,
        PendingCancel,

        FinishedSearchOK = 10,
        FinishedSearchError = 100,
        FinishedSearchCancelled = 110
    }
}
