/*
 * Shows a window reporting a firmware update's outcome, with a message picked by a success flag
 * and an Ok button that closes it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ControlSuiteApplication.ViewModels;
using DraroBex.Views.TemplatedControls;
using ReactiveUI;

namespace DraroBex.Views.UserControls;

public partial class FirmwareUpdateSuccessWindow : Window
{
    /// <summary>
    /// Defaults to the success message.
    /// </summary>
    public FirmwareUpdateSuccessWindow() : this(true)
    {
    }

    public FirmwareUpdateSuccessWindow(bool isSuccess)
    {
        // Must run first so MessageText and OkButton exist before being set.
        InitializeComponent();

        MessageText.Text = isSuccess
            ? "Firmware updated successfully."
            : "Firmware update failed. Please restart both the application and your device, then try again. If the problem persists, contact Belvonia Support.";

        // Wrapping Close in a ReactiveCommand makes pressing Ok close this window.
        OkButton.DataContext = new TextButtonViewModel("Ok", ReactiveCommand.Create(Close));
    }
}
