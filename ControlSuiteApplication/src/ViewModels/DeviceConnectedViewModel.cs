/*
 * Shows whether the device is connected, driven only by the device's connection-status event. It
 * starts as Disconnected with "Not Connected" and switches to Success with "Connected" on a
 * Connected event. Any other connection value goes back to Disconnected. Each change is followed
 * by notifications for the text, the status and the derived flags listed below.
 */
using System.ComponentModel;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.ValueObjects;

namespace ControlSuiteApplication.ViewModels;

public class DeviceConnectedViewModel : IDeviceStatusViewModel
{
    private IDevice _device;
    
    public event PropertyChangedEventHandler? PropertyChanged;

    public string StatusText { get; private set; } = "Not Connected";
    public Status Status { get; private set; } = Status.Disconnected;

    public DeviceConnectedViewModel(IDevice device)
    {
        _device = device;
        _device.ConnectionStatusChanged += ConnectivityChanged;
    }

    private void ConnectivityChanged(object sender, ConnectionStatusType newConnectionStatus)
    {
        // Uses the event argument rather than reading the device, so the shown state follows the
        // order in which events arrive.
        if (newConnectionStatus == ConnectionStatusType.Connected)
        {
            Status = Status.Success;
            StatusText = "Connected";
        }
        else
        {
            Status = Status.Disconnected;
            StatusText = "Not Connected";
        }
        
        _raiseStatusChanged();
    }

    /// <summary>
    /// Derived flags are announced with Status because the interface computes them from it.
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
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IDeviceStatusViewModel.IsGrey)));
    }
}
