/*
 * Declares the same members as the text button view model: button text, click command and enabled
 * flag, with change notification.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace ControlSuiteApplication.ViewModels
{
    public interface IBrirorexTextImageButtonViewModel : INotifyPropertyChanged
    {
        string ButtonText { get; }
        ICommand ClickAction { get; }
        bool IsEnabled { get; }
    }
}
