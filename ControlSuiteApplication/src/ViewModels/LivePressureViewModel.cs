/*
 * Shows the device's live pressure as text in pascals. Value reads LivePressure every time it is
 * requested. Each SamplesReceived event only raises PropertyChanged for Value, which makes a bound
 * view read it again.
 */
using System.ComponentModel;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteApplication.Services;
using ControlSuiteDomain.ValueObjects;
using ControlSuiteDomain.Services;

namespace ControlSuiteApplication.ViewModels;

public class LivePressureViewModel : ILiveDevicePropertyViewModel, INotifyPropertyChanged
{
    private IDevice _device;

    public event PropertyChangedEventHandler PropertyChanged;

    public string Value => _device.LivePressure.ToString();
    public string Heading { get; } = "Pressure";
    public string Unit { get; } = "Pa";

    public LivePressureViewModel(IDevice device)
    {
        _device = device;

        // hook into the device samples received event to get new values
        _device.SamplesReceived += (sender, args) =>
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
        };
    }
}
