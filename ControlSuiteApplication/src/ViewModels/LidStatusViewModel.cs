/*
 * Shows whether the device lid is open or closed by reading the device's LidOpen flag. The
 * lid-status event and every sample batch both run the same update. An open lid maps to Error with
 * "Open", and a closed lid to Success with "Closed". Each update then raises notifications for the
 * text, the status and the derived flags.
 */
using System.ComponentModel;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.ValueObjects;

namespace ControlSuiteApplication.ViewModels;

public class LidStatusViewModel : IDeviceStatusViewModel
{
    private IDevice _device;
    
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Shows open with Error from construction until the first event, whatever the lid's real
    /// state.
    /// </summary>
    public string StatusText { get; private set; } = "Open";
    public Status Status { get; private set; } = Status.Error;

    public LidStatusViewModel(IDevice device)
    {
        _device = device;
        _device.LidStatusChanged += _deviceLidStatusChanged;
        _device.SamplesReceived += _samplesReceivedHandler;
    }

    /// <summary>
    /// The event's bool is ignored; the state is always read from the device.
    /// </summary>
    private void _deviceLidStatusChanged(object sender, bool e)
    {
        _updateStatus();
    }
    
    private void _samplesReceivedHandler(object sender, float[] samples)
    {
        _updateStatus();
    }
    
    private void _updateStatus()
    {
        if (_device.LidOpen)
        {
            Status = Status.Error;
            StatusText = "Open";
        }
        else
        {
            Status = Status.Success;
            StatusText = "Closed";
        }
        _raiseStatusChanged();
    }

    /// <summary>
    /// Raised on every update, even when nothing changed, since no previous value is compared.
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
