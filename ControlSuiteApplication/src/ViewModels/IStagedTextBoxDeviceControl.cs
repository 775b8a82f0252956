/*
 * Staged text entry for a device value: the entered text, its validity and integer value, a
 * heading, an invalid-entry message, a unit and an enabled flag.
 */
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels
{
    public interface IStagedTextBoxDeviceControl : INotifyPropertyChanged
    {
        string EnteredValue { get; set; }
        bool IsValid { get; }
        string Heading { get; set; }
        string InvalidEntryString { get; set; }
        string Unit { get; set; }
        int IntValue { get; }
        bool IsEnabled { get; }
    }
}
