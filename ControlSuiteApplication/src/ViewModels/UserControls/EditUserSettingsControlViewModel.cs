/*
 * Backs the user settings panel. It lets the user pick a sample rate, shows the firmware version
 * and update progress, and enables the rate picker only while changes are allowed. A new rate is
 * written into the shared staged device settings and pushed to the device through an update action
 * from the injected factory. Enablement is recomputed on events for staged-settings validity,
 * connection, recording state and firmware update progress, all subscribed in the constructor. At
 * construction, the staged settings are also copied into the stored user settings.
 */
using System.ComponentModel;
using ControlSuiteApplication.UseCases;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Entities.Users;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.Services.Users;
using ControlSuiteDomain.ValueObjects;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.ViewModels.UserControls;

public class EditUserSettingsControlViewModel : IEditUserSettingsControlViewModel
{
    private bool _sampleRateSelectionIsEnabled;
    private readonly IUserSettingsRepository _userSettingsRepository;
    private readonly ILogger<EditUserSettingsControlViewModel> _logger;
    private SampleRates _selectedSampleRate;
    private readonly StagedDeviceSettings _stagedDeviceSettings;
    private readonly StagedDeviceSampleRate _stagedDeviceSampleRate;
    private readonly IUpdateDeviceSettingsAction _updateDeviceSettingsAction;
    private readonly IRecordingDetails _recordingDetails;
    private readonly IDevice _device;
    
    public event PropertyChangedEventHandler? PropertyChanged;

    public List<SampleRates> AvailableSampleRates { get; } =
    [
        SampleRates.Rate125KSps,
        SampleRates.Rate250KSps,
        SampleRates.Rate500KSps
    ];

    public SampleRates SelectedSampleRate 
    { 
        get => _selectedSampleRate;
        set
        {
            // The value is always stored and announced, but the staged rate changes and a device
            // update starts only when the integer form differs from the staged value, so picking
            // the already staged rate sends nothing. The update's task is not awaited, so the
            // setter returns before the device update completes.
            _selectedSampleRate = value;
            if (_stagedDeviceSampleRate.Value != value.ToInt())
            {
                _stagedDeviceSampleRate.Value = value.ToInt();
                _updateSettings();
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedSampleRate)));
        }
    }

    public bool SampleRateSelectionIsEnabled
    {
        get => _sampleRateSelectionIsEnabled;
        set
        {
            // Every recomputation below goes through this setter, so each one raises a
            // notification, even for an unchanged value.
            _sampleRateSelectionIsEnabled = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SampleRateSelectionIsEnabled)));
        }
    }

    public IRecordingDetailsDirectoryBoxViewModel OutputDirectoryBoxViewModel { get; }

    public IBrirorexTextButtonViewModel DoneButtonViewModel { get; }

    public IBrirorexTextButtonViewModel UpdateFirmwareButtonViewModel { get; }

    public string FirmwareInformationMessage { get; private set; }

    public string FirmwareVersionMessage { get; private set; }

    public bool IsUpdateInProgress { get; private set; }
    
    public EditUserSettingsControlViewModel(IUserSettingsRepository userSettingsRepository, ILogger<EditUserSettingsControlViewModel> logger, StagedDeviceSettings stagedDeviceSettings, IBrirorexTextButtonViewModel updateFirmwareButtonViewModel, IRecordingDetailsDirectoryBoxViewModel outputDirectoryBoxViewModel, IUpdateDeviceSettingsActionFactory updateDeviceSettingsActionFactory, IRecordingDetails recordingDetails, IDevice device)
    {
        _userSettingsRepository = userSettingsRepository;
        _logger = logger;
        _stagedDeviceSettings = stagedDeviceSettings;
        _stagedDeviceSettings.ValidityChanged += _stagedDeviceSettingValidityChangedHandler;
        _stagedDeviceSampleRate = stagedDeviceSettings.SampleRate;
        _recordingDetails = recordingDetails;
        _recordingDetails.RecordingStateChanged += _recordingStateChangedHandler;
        _device = device;
        _device.ConnectionStatusChanged += _connectionStatusChangedHandler;
        _device.FirmwareUpdateProgressChanged += _firmwareUpdateProgressChangedHandler;
        // One update action is created per view model and reused for every rate change.
        _updateDeviceSettingsAction = updateDeviceSettingsActionFactory.CreateUpdateDeviceSettingsAction();
        UpdateFirmwareButtonViewModel = updateFirmwareButtonViewModel;
        OutputDirectoryBoxViewModel = outputDirectoryBoxViewModel;
        // Goes through the property, not the field, so the compare-and-push logic runs here too.
        // If the converted rate's integer form equals the staged value, nothing is pushed to the
        // device.
        SelectedSampleRate = stagedDeviceSettings.ToDeviceSettings().TargetSampleRate_Hz.UintToSampleRate(); 
        FirmwareVersionMessage = "Version " + _device.FirmwareVersion;
        // The backing field is set directly, so no change event is raised. Validity, connection,
        // recording and firmware update events re-evaluate it.
        _sampleRateSelectionIsEnabled = _deviceSettingsUpdatable();
        
        // Called once at construction. The returned task is not awaited, so the repository write
        // may finish after the constructor returns.
        _updateUserSettings();
    }
    
    private async Task _updateUserSettings()
    {
        _logger.LogInformation("Updating user settings...");
        var userSettings = await _userSettingsRepository.GetUserSettingsAsync();
        
        var settings = _stagedDeviceSettings.ToDeviceSettings();

        // Target pressure is always stored as 0, whatever the staged settings hold; the other
        // three fields come from the staged settings.
        userSettings.TargetPressure_Pa = 0;
        userSettings.TargetCurrentRangeIsHigh = settings.TargetCurrentRangeHigh;
        userSettings.TargetSampleRate_Hz = settings.TargetSampleRate_Hz;
        userSettings.TargetVoltage_mV = settings.TargetVoltage_mV;
        
        await _userSettingsRepository.UpdateUserSettingsAsync(userSettings);

        _logger.LogInformation("User settings updated.");
    }

    private async Task _updateSettings()
    {
        await _updateDeviceSettingsAction.UpdateDeviceSettingsAsync();
    }

    private void _stagedDeviceSettingValidityChangedHandler(object sender, bool newValue)
    {
        SampleRateSelectionIsEnabled = _deviceSettingsUpdatable();
    }

    /// <summary>
    /// Settings may only be changed while the staged values are valid and the device is connected.
    /// Changes are also blocked during a firmware update and while a recording is starting,
    /// running or saving.
    /// </summary>
    private bool _deviceSettingsUpdatable()
    {
        return !IsUpdateInProgress &&
               _stagedDeviceSettings.IsValid && 
               _device.ConnectionState == ConnectionStatusType.Connected &&
               _recordingDetails.CurrentRecordingState != RecordingState.StartingRecording &&
               _recordingDetails.CurrentRecordingState != RecordingState.RecordingInProgress &&
               _recordingDetails.CurrentRecordingState != RecordingState.Saving;
    }

    private void _recordingStateChangedHandler(object sender, EventArgs e)
    {
        SampleRateSelectionIsEnabled = _deviceSettingsUpdatable();
    }

    private void _firmwareUpdateProgressChangedHandler(object sender, bool currentStatus)
    {
        // An update in progress forces selection off. When the update ends, selection is worked
        // out again.
        if (currentStatus)
        {
            IsUpdateInProgress = true;
            FirmwareInformationMessage = "Updating Firmware. Do not disconnect device...";
            SampleRateSelectionIsEnabled = false;
        }
        else
        {
            // Cleared before the recomputation, because _deviceSettingsUpdatable reads
            // IsUpdateInProgress and would otherwise still return false.
            IsUpdateInProgress = false;
            SampleRateSelectionIsEnabled = _deviceSettingsUpdatable();
        }
        
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUpdateInProgress)));
        // FirmwareInformationMessage is only assigned when an update starts, so after it ends the
        // same message is announced again.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FirmwareInformationMessage)));
    }

    private void _connectionStatusChangedHandler(object sender, ConnectionStatusType newState)
    {
        if (newState == ConnectionStatusType.Connected)
        {
            // Version text is refreshed only on connect; a disconnect leaves the last version
            // shown.
            FirmwareVersionMessage = "Version " + _device.FirmwareVersion;
            
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FirmwareVersionMessage)));
        }

        // Runs for every connection value, so a disconnect turns the picker off.
        SampleRateSelectionIsEnabled = _deviceSettingsUpdatable();
    }
}
