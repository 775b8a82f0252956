/*
 * Text button view model: button text, a click command and an enabled flag, with property change
 * notification.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace ControlSuiteApplication.ViewModels
{
    public interface IBrirorexTextButtonViewModel : INotifyPropertyChanged
    {
        string ButtonText { get; }
        ICommand ClickAction { get; }
        bool IsEnabled { get; }
    }
}
