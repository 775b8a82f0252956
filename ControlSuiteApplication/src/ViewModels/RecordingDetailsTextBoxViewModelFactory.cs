/*
 * Builds the six recording-detail field view models, giving each the same IRecordingDetails and
 * validity checker it was handed. All fields therefore read and write one shared details object
 * and see the same state events. Each Create call makes a new instance, so calling one twice
 * yields two view models that both subscribe to those events.
 */
using ControlSuiteDomain.Entities.Recordings;

namespace ControlSuiteApplication.ViewModels
{
    public class RecordingDetailsTextBoxViewModelFactory : IRecordingDetailsTextBoxViewModelFactory
    {
        private IRecordingDetails _recordingDetails;
        private IRecordingDetailsValidityChecker _recordingDetailsValidityChecker;

        /// <summary>
        /// Only stores the dependencies; no view model exists until a Create method is called.
        /// </summary>
        public RecordingDetailsTextBoxViewModelFactory (IRecordingDetails recordingDetails, IRecordingDetailsValidityChecker recordingDetailsValidityChecker)
        {
            _recordingDetails = recordingDetails;
            _recordingDetailsValidityChecker = recordingDetailsValidityChecker;
        }

        public IRecordingDetailsTextBoxViewModel CreateInvestigationNameViewModel() => new InvestigationNameViewModel(_recordingDetails, _recordingDetailsValidityChecker);
        public IRecordingDetailsTextBoxViewModel CreateSampleIDViewModel() => new SampleIDViewModel(_recordingDetails, _recordingDetailsValidityChecker);
        public IRecordingDetailsTextBoxViewModel CreateNanoporeIDViewModel() => new NanoporeIDViewModel(_recordingDetails, _recordingDetailsValidityChecker);
        public IRecordingDetailsNumericUpDownViewModel CreateDilutionViewModel() => new DilutionViewModel(_recordingDetails, _recordingDetailsValidityChecker);
        public IRecordingDetailsNumericUpDownViewModel CreateParticleSizeViewModel() => new ParticleSizeViewModel(_recordingDetails, _recordingDetailsValidityChecker);
        public IRecordingDetailsNumericUpDownViewModel CreateConcentrationViewModel() => new ConcentrationViewModel(_recordingDetails, _recordingDetailsValidityChecker);
    }
}
