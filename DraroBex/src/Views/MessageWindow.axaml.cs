using Avalonia.Controls;
using ControlSuiteApplication.ViewModels;
using ReactiveUI;

namespace DraroBex.Views;

/// <summary>
/// A message with an OK button: the recovered-recording notice and the startup failure.
/// </summary>
public partial class MessageWindow : Window
{
    public MessageWindow() : this("", "")
    {
    }

    public MessageWindow(string title, string message)
    {
        InitializeComponent();
        Title = title;
        MessageText.Text = message;
        OkButton.DataContext = new TextButtonViewModel("Ok", ReactiveCommand.Create(Close));
    }
}
