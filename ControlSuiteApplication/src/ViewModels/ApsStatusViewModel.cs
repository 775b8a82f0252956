/*
 * Turns the device's pressure-system status code and connection state into a Status value and
 * display text for one status indicator. Each batch of samples from the device re-reads the
 * connection state and status code. For the operational codes, the status service's
 * PressureReached flag chooses between Active and Adjusting. A connection change away from
 * Connected forces the inactive state at once, without waiting for samples. After each update,
 * notifications go out for the text, the status and the interface's derived flags.
 */
using System.ComponentModel;
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities.Device;

namespace ControlSuiteApplication.ViewModels;

public class ApsStatusViewModel : IDeviceStatusViewModel
{
    private IDevice _device;
    private IDeviceStatusService _deviceStatusService;
    
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Starts as Failed with "Inactive", the same pair _becomeInactive sets, so the indicator shows
    /// inactive until the first sample batch or connection event.
    /// </summary>
    public string StatusText { get; private set; } = "Inactive";
    public Status Status { get; private set; } = Status.Failed;

    public ApsStatusViewModel(IDevice device, IDeviceStatusService deviceStatusService)
    {
        _device = device;
        _deviceStatusService = deviceStatusService;

        _device.SamplesReceived += _samplesReceivedHandler;
        _device.ConnectionStatusChanged += _connectionStatusChangedHandler;
    }

    private void _samplesReceivedHandler(object sender, float[] samples)
    {
        // Connection is checked before the status code, so while not connected ApsStatus is not
        // read and the indicator goes inactive.
        if (_device.ConnectionState != ControlSuiteDomain.ValueObjects.ConnectionStatusType.Connected)
        {
            _becomeInactive();
            _raiseStatusChanged();
            return;
        }
        
        switch (_device.ApsStatus)
        {
            case ControlSuiteDomain.Enums.ApsStatusCodes.Active: 
            case ControlSuiteDomain.Enums.ApsStatusCodes.Standby: 
            case ControlSuiteDomain.Enums.ApsStatusCodes.MovingHome:
                // Example: code Standby with PressureReached false gives Calibrating and
                // "Adjusting", which makes IsGrey true; with PressureReached true it gives Success
                // and "Active".
                if (_deviceStatusService.PressureReached)
                {
                    Status = Status.Success;
                    StatusText = "Active";
                }
                else
                {
                    Status = Status.Calibrating;
                    StatusText = "Adjusting";
                }
                
                break;
            case ControlSuiteDomain.Enums.ApsStatusCodes.Calibrating:
                Status = Status.Calibrating;
                StatusText = "Calibrating";
                break;
            case ControlSuiteDomain.Enums.ApsStatusCodes.Error:
                Status = Status.Error;
                StatusText = "Error";
                break;
            case ControlSuiteDomain.Enums.ApsStatusCodes.Leak:
                Status = Status.Leak;
                StatusText = "Leak";
                break;
            // Uninitialised and any unlisted code fall back to Failed with "Inactive"; the
            // notification after the switch covers this path too.
            case ControlSuiteDomain.Enums.ApsStatusCodes.Uninitialised:
            default:
                _becomeInactive();
                break;
        }
        
        _raiseStatusChanged();
    }

    private void _connectionStatusChangedHandler(object sender, ControlSuiteDomain.ValueObjects.ConnectionStatusType newState)
    {
        // Only a loss of connection acts here; after a reconnect the status stays inactive until
        // the next sample batch runs the full mapping.
        if (newState != ControlSuiteDomain.ValueObjects.ConnectionStatusType.Connected)
        {
            _becomeInactive();
            _raiseStatusChanged();
        }
    }

    private void _becomeInactive()
    {
        Status = Status.Failed;
        StatusText = "Inactive";
    }

    /// <summary>
    /// Each derived flag is computed from Status by the interface, so each needs its own
    /// notification for bound views to refresh.
    /// </summary>
    private void _raiseStatusChanged()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusText)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IDeviceStatusViewModel.IsSuccess)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IDeviceStatusViewModel.IsFailed)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IDeviceStatusViewModel.IsDisconnected)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IDeviceStatusViewModel.IsCalibrating)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IDeviceStatusViewModel.IsLeak)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IDeviceStatusViewModel.IsError)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IDeviceStatusViewModel.IsGrey)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IDeviceStatusViewModel.IsRed)));
    }
}
