using System.Windows;

namespace ConvertToEVRELIA270
{
    /// <summary>
    /// The program's start: App.xaml opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
