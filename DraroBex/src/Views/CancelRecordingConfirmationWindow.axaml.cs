using Avalonia.Controls;
using ControlSuiteApplication.ViewModels;

namespace DraroBex.Views;

/// <summary>
/// Asks whether to cancel the recording; the view model records the choice and asks to close.
/// </summary>
public partial class CancelRecordingConfirmationWindow : Window
{
    public CancelRecordingConfirmationWindow() : this(new CancelRecordingConfirmationViewModel())
    {
    }

    public CancelRecordingConfirmationWindow(CancelRecordingConfirmationViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.CloseRequested += Close;
    }
}
