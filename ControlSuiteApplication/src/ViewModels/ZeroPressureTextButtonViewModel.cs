using System.ComponentModel;
using System.Windows.Input;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.ValueObjects;

namespace ControlSuiteApplication.ViewModels;

/// <summary>
/// Button whose enabled state depends on the connection, the pressure-system status and the
/// recording state, re-evaluated on each of their change events.
/// </summary>
public class ZeroPressureTextButtonViewModel : IBrirorexTextButtonViewModel
{
    private IRecordingDetails _recordingDetails;
    private IDevice _device;
    private void _setIsEnabled()
    {
        // The zero-pressure action is only allowed while the device is connected, the pressure
        // system is operational, and no recording is starting, saving or stopping. NotInRecording and
        // RecordingInProgress are the allowed states.
        IsEnabled = _device.ConnectionState == ConnectionStatusType.Connected &&
                    _device.ApsStatus.IsOperational() &&
                    (_recordingDetails.CurrentRecordingState == RecordingState.NotInRecording ||
                     _recordingDetails.CurrentRecordingState == RecordingState.RecordingInProgress);

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
    }

    private void _connectionStatusChangedEventHandler(object sender, ConnectionStatusType connectionStatus)
    {
        _setIsEnabled();
    }

    private void _apsStatusChangedEventHandler(object sender, ApsStatusCodes apsStatus)
    {
        _setIsEnabled();
    }

    private void _recordingStateChangedEventHandler(object sender, EventArgs e)
    {
        _setIsEnabled();
    }

    /// <summary>
    /// The isEnabled argument is ignored. The button starts as the device and recording state
    /// allow, and follows them on each of the three events.
    /// </summary>
    public ZeroPressureTextButtonViewModel(IRecordingDetails recordingDetails, IDevice device, string buttonText, ICommand clickAction, bool isEnabled)
    {
        ButtonText = buttonText;
        ClickAction = clickAction;
        _device = device;
        _device.ConnectionStatusChanged += _connectionStatusChangedEventHandler;
        _device.ApsStatusChanged += _apsStatusChangedEventHandler;
        _recordingDetails = recordingDetails;
        _recordingDetails.RecordingStateChanged += _recordingStateChangedEventHandler;
        _setIsEnabled();
    }

    public string ButtonText { get; set; }
    public ICommand ClickAction { get; set; }
    public bool IsEnabled { get; set; }
    public event PropertyChangedEventHandler? PropertyChanged;
}
