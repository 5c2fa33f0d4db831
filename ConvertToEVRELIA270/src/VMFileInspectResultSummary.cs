using System.Collections.Generic;
using System.Linq;
using ConvertToEVRELIA270.Interfaces;

namespace ConvertToEVRELIA270
{
    /// <summary>
    /// View model of FileInspectResultsSummary: the files that passed inspection beside those that
    /// failed, each failure with its ErrMsg.
    /// </summary>
    public class VMFileInspectResultSummary
    {
        public VMFileInspectResultSummary(IEnumerable<IExcelExternalLinkUpdater> colInspectedOK,
            IEnumerable<IExcelExternalLinkUpdater> colInspectedFail)
        {
            InspectedOK = colInspectedOK.ToList();
            InspectedFail = colInspectedFail.ToList();
        }

        public List<IExcelExternalLinkUpdater> InspectedOK { get; private set; }

        public List<IExcelExternalLinkUpdater> InspectedFail { get; private set; }
    }
}
