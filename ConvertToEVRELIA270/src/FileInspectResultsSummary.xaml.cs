using System.Windows;

namespace ConvertToEVRELIA270
{
    /// <summary>
    /// Lists the files that passed inspection beside those that failed; OK closes it.
    /// </summary>
    public partial class FileInspectResultsSummary : Window
    {
        public FileInspectResultsSummary(VMFileInspectResultSummary vm)
        {
            InitializeComponent();
            this.DataContext = vm;
        }
    }
}
