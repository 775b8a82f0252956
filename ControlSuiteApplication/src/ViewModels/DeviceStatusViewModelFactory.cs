/*
 * Builds the three status indicator view models around one shared device, and passes the status
 * service only to the pressure-system indicator. Each call returns a new instance, and that
 * instance subscribes to the device's events itself.
 */
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities.Device;

namespace ControlSuiteApplication.ViewModels;

public class DeviceStatusViewModelFactory : IDeviceStatusViewModelFactory
{
    private IDevice _device;
    private IDeviceStatusService _deviceStatusService;
    
    public DeviceStatusViewModelFactory(IDevice device, IDeviceStatusService deviceStatusService)
    {
        _device = device;
        _deviceStatusService = deviceStatusService;
    }

    public IDeviceStatusViewModel CreateLidStatusViewModel()
    {
        return new LidStatusViewModel(_device);
    }

    public IDeviceStatusViewModel CreateDeviceConnectedViewModel()
    {
        return new DeviceConnectedViewModel(_device);
    }

    public IDeviceStatusViewModel CreateApsStatusViewModel()
    {
        return new ApsStatusViewModel(_device, _deviceStatusService);
    }
}
