/*
 * Receives decoded command packets from the read loop and republishes each through
 * CommandPacketReceived.
 */
using ControlSuiteInfrastructure.DataStructures;

namespace ControlSuiteInfrastructure.Services.DeviceComms;

public interface IIncomingCommandChannel
{
    event EventHandler<CommandPacket> CommandPacketReceived;
    void EnqueuePacket(CommandPacket packet);
    void Stop();
}
