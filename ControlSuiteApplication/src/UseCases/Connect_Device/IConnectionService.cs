/*
 * Declares one awaitable operation that connects the device.
 */
namespace ControlSuiteApplication.UseCases.Connect_Device
{
    public interface IConnectionService
    {
        Task ConnectDeviceAsync();
    }

}
