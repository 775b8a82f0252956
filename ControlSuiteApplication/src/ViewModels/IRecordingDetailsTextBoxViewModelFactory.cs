/*
 * Factory contract for recording-details fields. It builds text boxes for investigation name,
 * sample ID and nanopore ID. It builds numeric up-down fields for dilution, particle size and
 * concentration.
 */
namespace ControlSuiteApplication.ViewModels
{
   

    public interface IRecordingDetailsTextBoxViewModelFactory
    {
        IRecordingDetailsTextBoxViewModel CreateInvestigationNameViewModel();
        IRecordingDetailsTextBoxViewModel CreateSampleIDViewModel();
        IRecordingDetailsTextBoxViewModel CreateNanoporeIDViewModel();
        IRecordingDetailsNumericUpDownViewModel CreateDilutionViewModel();
        IRecordingDetailsNumericUpDownViewModel CreateParticleSizeViewModel();
        IRecordingDetailsNumericUpDownViewModel CreateConcentrationViewModel();
    }
}
