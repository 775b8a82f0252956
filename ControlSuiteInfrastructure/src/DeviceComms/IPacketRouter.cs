/*
 * Sends commands to the device and awaits their two value bytes, and raises sample, sample-timeout
 * and disconnect events.
 */
using ControlSuiteInfrastructure.DataStructures;

namespace ControlSuiteInfrastructure.Services.DeviceComms;

public interface IPacketRouter : IDisposable
{
    event EventHandler<SamplePacket> SamplePacketReceived;
    event EventHandler? SamplePacketTimeoutElapsed;
    event EventHandler? PortDisconnected;
    Task<byte[]> SendCommandAsync(CommandPacket packet);
}
