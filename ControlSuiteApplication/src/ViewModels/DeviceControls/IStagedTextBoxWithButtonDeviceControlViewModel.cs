/*
 * Extends the staged text box device control with a text button view model and change
 * notification.
 */
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels.DeviceControls
{
    public interface IStagedTextBoxWithButtonDeviceControlViewModel:IStagedTextBoxDeviceControl, INotifyPropertyChanged
    {
        IBrirorexTextButtonViewModel TextButtonViewModel { get; }
    }
}
