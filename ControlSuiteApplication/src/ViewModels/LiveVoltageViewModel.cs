/*
 * Shows the device's live voltage as text in millivolts. Value starts as "0" and is refreshed only
 * when DeviceSettingsChanged fires, by reading LiveVoltage. It therefore keeps its last value
 * between settings changes, whatever samples arrive.
 */
using System.ComponentModel;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Services;
using ControlSuiteDomain.ValueObjects;
using Avalonia.Media;

namespace ControlSuiteApplication.ViewModels;

public class LiveVoltageViewModel : ILiveDevicePropertyViewModel, INotifyPropertyChanged
{
    private IDevice _device;

    public event PropertyChangedEventHandler PropertyChanged;

    public string Heading { get; } = "Voltage";
    public string Value { get; set; } = "0";
    public string Unit { get; } = "mV";

    public LiveVoltageViewModel(IDevice device)
    {
        _device = device;

        // The handler is marked async but contains no await, so it runs synchronously with the
        // event.
        _device.DeviceSettingsChanged += async (sender, args) =>
        {
            Value = _device.LiveVoltage.ToString();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
        };
    }
}
