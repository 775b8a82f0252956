/*
 * Factory contract for the staged voltage and pressure entry controls and the run time indicator.
 */
namespace ControlSuiteApplication.ViewModels
{
    public interface IDeviceControlViewModelFactory
    {
        IStagedTextBoxDeviceControl CreateStagedVoltageControlViewModel();
        IStagedTextBoxDeviceControl CreateStagedPressureControlViewModel();
        ITextWithIndicatorViewModel CreateRunTimeControlViewModel();
    }
}
