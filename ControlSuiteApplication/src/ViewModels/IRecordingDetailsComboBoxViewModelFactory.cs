/*
 * Factory contract whose single method builds the electrolyte type recording-details field.
 */
namespace ControlSuiteApplication.ViewModels
{
    public interface IRecordingDetailsComboBoxViewModelFactory
    {
        IRecordingDetailsElectrolyteTypeComboBoxViewModel CreateElectrolyteTypeViewModel();
    }
}
