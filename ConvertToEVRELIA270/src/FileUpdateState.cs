/*
 * Lists the stages of a file's inspect-then-update lifecycle. Values are set explicitly with gaps
 * between the groups, and Unassigned is zero, so it is the default.
 */
namespace ConvertToEVRELIA270
{
    public enum FileUpdateState
    {
        Unassigned = 0,

        NotInspectedYet = 1,

        InspectingNow = 2,

        BinaryFileTypeNotSupported = 3,

        InspectedOKNoUpdateNeeded = 4,
        InspectedOKUpdatesNeeded = 5,

        InspectCancelPending = 7,
        InspectCancelled = 8,
        InspectFailed = 10,

        UpdatingNow = 20,
        UpdatingCancelPending = 24,
        UpdatingCancelled = 26,
        
        FinishedUpdateNoUpdateNeeded = 30,
        FinishedUpdatedOK = 40,
        FinishedUpdateFailed = 50
    }
    
}
