/*
 * Avalonia user control whose content comes from its XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DraroBex.Views.UserControls
{
    public partial class RecordingDetails : UserControl
    {
        public RecordingDetails()
        {
            // Loads the controls declared in the paired XAML file; without this the control stays
            // empty.
            InitializeComponent();
        }
    }
}
