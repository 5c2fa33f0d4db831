/*
 * Builds the main window and gets its view model from ViewModelFactory. It closes the window when
 * that object raises CloseWindowRequest and sets it as the DataContext for XAML bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace ConvertToEVRELIA270
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private VM _vm;

        public MainWindow()
        {
            InitializeComponent();
            _vm = Interfaces.ViewModelFactory.GetViewModelStd();

            _vm.CloseWindowRequest += (obj, args) =>
                {
                    Close();
                };

            this.DataContext = _vm;
        }
    }
}
