/*
 * Presents the electrolyte type combo box as a recording-details field with a heading and
 * validity, enabled and visibility flags.
 */
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels
{
    public interface IRecordingDetailsElectrolyteTypeComboBoxViewModel : INotifyPropertyChanged
    {
        string Heading { get; }
        bool IsValid { get; }
        bool IsEnabled { get; }
        public bool IsVisible { get; }
        IElectrolyteTypeComboBoxViewModel ElectrolyteTypeComboBoxViewModel { get; }
    }
}
