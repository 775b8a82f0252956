/*
 * Creates the advanced user settings dialog view model. It combines the staged settings, update
 * action factory, recording details and device it holds with the prompt, button factory and
 * directory box supplied on each call. Each call builds a new view model, which subscribes to
 * events on the shared staged settings, recording details and device.
 */
using ControlSuiteApplication.UseCases;
using ControlSuiteApplication.ViewModels.DialogWindows.AdvancedUserSettings;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using DraroBex.DialogWindowPrompts;

namespace ControlSuiteApplication.ViewModels.DialogWindows
{
    public class DialogWindowViewModelFactory: IDialogWindowViewModelFactory
    {
        private readonly StagedDeviceSettings _stagedDeviceSettings;
        private readonly IUpdateDeviceSettingsActionFactory _updateDeviceSettingsActionFactory;
        private readonly IRecordingDetails _recordingDetails;
        private readonly IDevice _device;

        public DialogWindowViewModelFactory(StagedDeviceSettings stagedDeviceSetting,
            IUpdateDeviceSettingsActionFactory updateDeviceSettingsActionFactory, IRecordingDetails recordingDetails, IDevice device)
        {
            _stagedDeviceSettings = stagedDeviceSetting;
            _updateDeviceSettingsActionFactory = updateDeviceSettingsActionFactory;
            _recordingDetails = recordingDetails;
            _device = device;
        }
        
        public IEditUserSettingsDialogViewModel CreateEditAdvancedUserSettingsDialogWindowViewModel(
            IDialogWindowPrompt dialogWindowPrompt,
            IButtonViewModelFactory buttonViewModelFactory,
            IRecordingDetailsDirectoryBoxViewModel outputDirectoryBoxViewModel)
        {
            // Arguments follow the view model constructor's order, where the prompt comes after
            // the directory box view model and the update action factory comes before recording
            // details.
            return new EditUserSettingsDialogViewModel(_stagedDeviceSettings, buttonViewModelFactory,
                outputDirectoryBoxViewModel, dialogWindowPrompt, _updateDeviceSettingsActionFactory, _recordingDetails, _device);
        }
    }
}
