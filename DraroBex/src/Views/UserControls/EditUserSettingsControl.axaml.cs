using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace DraroBex.Views.UserControls;

/// <summary>Provides a control for editing the application and instrument user settings.</summary>
public partial class EditUserSettingsControl : UserControl
{
    public EditUserSettingsControl()
    {
        // Loads the compiled AXAML; the view binds to RecordingDetailsViewModel and needs that
        // DataContext set.
        InitializeComponent();
    }
}
