using Avalonia.Controls;

namespace DraroBex.Views
{
    //
    // This class defines the main application window.
    //
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Layout, bindings and the warning overlay come from MainWindow.axaml.
        /// </summary>
        public MainWindow()
        {
            // Loads the XAML tree; named controls exist only after this call.
            InitializeComponent();
        }
    }
}
