/*
 * Holds the dependencies shared by every edit-settings view model and combines them with two
 * per-call pieces, the firmware-update button and the output directory box. Each call returns a
 * new view model. That view model subscribes to events on the shared staged settings, recording
 * details and device, and creates its own device-settings update action from the stored factory.
 */
using ControlSuiteApplication.UseCases;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Services.Users;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.ViewModels.UserControls;

public class UserControlViewModelFactory : IUserControlViewModelFactory
{
    private IUserSettingsRepository _userSettingsRepository;
    private ILogger<EditUserSettingsControlViewModel> _logger;
    private StagedDeviceSettings _stagedDeviceSetting;
    private IUpdateDeviceSettingsActionFactory _updateDeviceSettingsActionFactory;
    private IRecordingDetails _recordingDetails;
    private IDevice _device;
    
    public UserControlViewModelFactory(
        IUserSettingsRepository userSettingsRepository,
        ILogger<EditUserSettingsControlViewModel> logger,
        StagedDeviceSettings stagedDeviceSetting,
        IUpdateDeviceSettingsActionFactory updateDeviceSettingsActionFactory,
        IRecordingDetails recordingDetails, IDevice device)
    {
        _userSettingsRepository = userSettingsRepository;
        _logger = logger;
        _stagedDeviceSetting = stagedDeviceSetting;
        _updateDeviceSettingsActionFactory = updateDeviceSettingsActionFactory;
        _recordingDetails = recordingDetails;
        _device = device;
    }
    
    /// <summary>
    /// Calling this more than once yields separate instances. They all react to the same shared
    /// events, and each one writes the staged settings into the user settings when constructed.
    /// </summary>
    public IEditUserSettingsControlViewModel CreateEditUserSettingsViewModel(IBrirorexTextButtonViewModel updateFirmwareButtonViewModel, IRecordingDetailsDirectoryBoxViewModel outputDirectoryBoxViewModel)
    {
        return new EditUserSettingsControlViewModel(_userSettingsRepository, _logger, _stagedDeviceSetting, updateFirmwareButtonViewModel, outputDirectoryBoxViewModel, _updateDeviceSettingsActionFactory, _recordingDetails, _device);
    }
}
