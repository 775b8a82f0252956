/*
 * Backs the top banner by assembling the button and control view models it shows, and tracks
 * whether the device is disconnected and whether a recording is under way. The constructor
 * subscribes to the device's connection event and the recording-state event, then builds each
 * child view model through the injected factories. The firmware-update button is not exposed as a
 * property; it is handed, with the output directory box, to the edit-settings view model. The two
 * flags change only in the two event handlers, and each handler raises a notification for its own
 * flag.
 */
using System.ComponentModel;
using ControlSuiteApplication.ViewModels.UserControls;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.Services;
using ControlSuiteDomain.ValueObjects;

namespace ControlSuiteApplication.ViewModels;

public class TopBannerViewModel : ITopBannerViewModel
{
    private IDevice _device;
    private IRecordingDetails _recordingDetails;
    
    public TopBannerViewModel(
        IDevice device, 
        IPCSInfo pcsInfo, 
        IButtonViewModelFactory buttonViewModelFactory,
        IUserControlViewModelFactory userControlViewModelFactory,
        IDeviceControlViewModelFactory deviceControlViewModelFactory,
        IRecordingDetailsDirectoryBoxViewModel outputDirectoryBoxViewModel,
        IRecordingDetails recordingDetails)
    {
        _device = device;
        _device.ConnectionStatusChanged += _deviceConnectionStatusChanged;
        _recordingDetails = recordingDetails;
        _recordingDetails.RecordingStateChanged += _currentStateChangedEventHandler;
        
        // Created before the edit-settings view model because it is passed to that view model's
        // factory call.
        var updateFirmwareButtonViewModel = buttonViewModelFactory.CreateUpdateFirmwareButtonViewModel();
        UserSettingsButtonViewModel = buttonViewModelFactory.CreateUserSettingsButtonViewModel();
        
        EditUserSettingsControlViewModel = userControlViewModelFactory.CreateEditUserSettingsViewModel(updateFirmwareButtonViewModel, outputDirectoryBoxViewModel);
        
        // Fixed at construction: the prefix "Version: " followed by the long version string.
        PCSVersion = "Version: " + pcsInfo.LongPcsVersion;

        RunTimeViewModel = deviceControlViewModelFactory.CreateRunTimeControlViewModel();

        ResetPlotsButtonViewModel = buttonViewModelFactory.CreateResetPlotsButtonViewModel();
        
        PauseResumeButtonViewModel = buttonViewModelFactory.CreatePauseResumeButtonViewModel();
        CancelRecordingButtonViewModel = buttonViewModelFactory.CreateCancelRecordingButtonViewModel();
        
        StartStopButtonViewModel = buttonViewModelFactory.CreateStartStopButtonViewModel();
        
        // Set from the current state, so the flag is right before any connection event arrives;
        // IsRecording has no such step and stays false until the first recording-state event.
        IsDisconnected = _device.ConnectionState != ConnectionStatusType.Connected;
    }
    
    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsDisconnected { get; private set; }
    public bool IsRecording { get; private set; }

    public IBrirorexImageButtonViewModel UserSettingsButtonViewModel { get; }

    public IEditUserSettingsControlViewModel EditUserSettingsControlViewModel { get; }

    public string PCSVersion { get; }
    public ITextWithIndicatorViewModel RunTimeViewModel { get; set; }
    public IBrirorexTextImageButtonViewModel ResetPlotsButtonViewModel { get; }
    public IBrirorexImageButtonViewModel PauseResumeButtonViewModel { get; }
    public IBrirorexImageButtonViewModel CancelRecordingButtonViewModel { get; }
    public IBrirorexTextButtonViewModel StartStopButtonViewModel { get; }

    /// <summary>
    /// Only the states where a recording is under way (from StartingRecording until it is saved or
    /// cancelled, paused ones included) count as recording. NotInRecording counts as not
    /// recording, as does any unlisted state.
    /// </summary>
    public void _currentStateChangedEventHandler(object sender, EventArgs e)
    {
        switch (_recordingDetails.CurrentRecordingState)
        {
            case RecordingState.StartingRecording:
            case RecordingState.Saving:
            case RecordingState.RecordingInProgress:
            case RecordingState.RecordingPaused:
            case RecordingState.RecordingLidOpen:
            case RecordingState.RecordingDisconnect:
            case RecordingState.Cancelling:
            IsRecording = true;
            break;
            case RecordingState.NotInRecording:
            default:
            IsRecording = false;
            break;
        }
        
        // Raised even when the computed value is unchanged.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRecording)));
    }

    private void _deviceConnectionStatusChanged(object sender, ConnectionStatusType e)
    {
        // Ignores the event argument and reads the device's ConnectionState instead, so only
        // Connected clears the flag.
        IsDisconnected = _device.ConnectionState != ConnectionStatusType.Connected;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDisconnected)));
    }
}
