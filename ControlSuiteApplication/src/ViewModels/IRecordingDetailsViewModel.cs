/*
 * Contract for the whole recording details form: its field view models plus form-level validity, a
 * summary message and its visibility; the defaults report no recording in progress and no
 * validation failures.
 */
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels;

public interface IRecordingDetailsViewModel : INotifyPropertyChanged
{
    IRecordingDetailsTextBoxViewModel InvestigationNameViewModel { get; }
    IRecordingDetailsTextBoxViewModel NanoporeIdViewModel { get; }
    IRecordingDetailsTextBoxViewModel SampleIdViewModel { get; }
    IRecordingDetailsNumericUpDownViewModel DilutionViewModel { get; }
    IRecordingDetailsNumericUpDownViewModel ParticleSizeViewModel { get; }
    IRecordingDetailsNumericUpDownViewModel ConcentrationViewModel { get; }
    IRecordingDetailsElectrolyteTypeComboBoxViewModel ElectrolyteTypeViewModel { get; }
    IRecordingTypeSliderViewModel RecordingTypeSliderViewModel { get; }
    bool IsValid { get; }
    string ValidationMessage { get; set; }
    bool IsValidationVisible { get; set; }
    /// <summary>
    /// Redeclared with new, hiding the inherited INotifyPropertyChanged event; a single public
    /// event in an implementing class satisfies both.
    /// </summary>
    new event PropertyChangedEventHandler? PropertyChanged;
    bool IsRecordingInProgress => false;
    int ValidationFailureCount => 0;
}
