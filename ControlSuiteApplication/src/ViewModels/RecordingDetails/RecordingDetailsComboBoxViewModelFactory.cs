/*
 * Builds electrolyte type view models tied to the shared recording details and the user settings
 * repository.
 */
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Services.Users;

namespace ControlSuiteApplication.ViewModels.RecordingDetails
{
    public class RecordingDetailsComboBoxViewModelFactory : IRecordingDetailsComboBoxViewModelFactory
    {
        private IRecordingDetails _recordingDetails;

        private IUserSettingsRepository _userSettingsRepository;

        public RecordingDetailsComboBoxViewModelFactory(IRecordingDetails recordingDetails, IUserSettingsRepository userSettingsRepository)
        {
            _recordingDetails = recordingDetails;
            _userSettingsRepository = userSettingsRepository;
        }

        /// <summary>
        /// Each call creates a new outer view model and a new inner combo box view model, and both
        /// are given the same recording details instance.
        /// </summary>
        public IRecordingDetailsElectrolyteTypeComboBoxViewModel CreateElectrolyteTypeViewModel() => new ElectrolyteTypeViewModel(_recordingDetails, new ElectrolyteTypeComboBoxViewModel(_recordingDetails, _userSettingsRepository));
    }
}
