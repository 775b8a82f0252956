/*
 * Image button view model: a click command and an enabled flag, with change notification.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace ControlSuiteApplication.ViewModels
{
    public interface IBrirorexImageButtonViewModel : INotifyPropertyChanged
    {
        ICommand ClickAction { get; }
        bool IsEnabled { get; }
    }
}
