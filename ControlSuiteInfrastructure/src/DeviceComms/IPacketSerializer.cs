/*
 * Encodes a command packet as the bytes written to the port.
 */
using ControlSuiteInfrastructure.DataStructures;

namespace ControlSuiteInfrastructure.Services.DeviceComms;

public interface IPacketSerializer
{
    byte[] SerializeCommandPacket(CommandPacket packet); 
}
