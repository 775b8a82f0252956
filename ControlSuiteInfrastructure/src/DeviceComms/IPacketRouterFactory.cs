/*
 * Creates a packet router connected to the device.
 */
namespace ControlSuiteInfrastructure.Services.DeviceComms;

public interface IPacketRouterFactory
{
    IPacketRouter CreatePacketRouter();
}
