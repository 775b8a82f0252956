/*
 * Exposes pressure and voltage flags, each paired with an event carrying a bool.
 */
namespace ControlSuiteApplication.Services
{
    public interface IDeviceStatusService
    {
        bool PressureReached { get; }
        bool VoltageReached { get; }
        event EventHandler<bool> DevicePressureReached;
        event EventHandler<bool> DeviceVoltageReached;

    }
}
