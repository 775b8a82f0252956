using Avalonia;
using Avalonia.Controls;

namespace DraroBex.Views.UserControls
{
    /// <summary>
    /// Interaction logic for LiveDisplay.axaml
    /// </summary>
    public partial class LiveDisplay : UserControl
    {
        /// <summary>
        /// Builds the XAML-declared tree; bindings resolve against a LiveDisplayViewModel
        /// DataContext.
        /// </summary>
        public LiveDisplay()
        {
            InitializeComponent();
        }
    }
}
