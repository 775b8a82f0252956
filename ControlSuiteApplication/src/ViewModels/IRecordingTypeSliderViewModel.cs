/*
 * Recording type switch: sample and calibration click commands with their button texts, a flag for
 * whether sample is selected, and an enabled flag.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace ControlSuiteApplication.ViewModels
{
    public interface IRecordingTypeSliderViewModel : INotifyPropertyChanged
    {
        ICommand SampleButtonClick { get; }
        ICommand CalibrationButtonClick { get; }
        bool IsSampleSelected { get; }
        string SampleButtonText { get; }
        string CalibrationButtonText { get; }

        bool IsEnabled { get; }
    }
}
