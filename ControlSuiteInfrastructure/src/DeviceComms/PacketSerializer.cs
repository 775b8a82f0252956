/*
 * Encodes a command packet as four bytes: a command-and-mode byte, a zero byte, then the two value
 * bytes. This is the inverse of PacketDeserializer.DeserializeCommandPacket.
 */
using System.IO.Ports;
using ControlSuiteInfrastructure.DataStructures;

namespace ControlSuiteInfrastructure.Services.DeviceComms;

public class PacketSerializer : IPacketSerializer
{
    public byte[] SerializeCommandPacket(CommandPacket packet)
    {
        using var memoryStream = new MemoryStream();
        using var binaryWriter = new BinaryWriter(memoryStream);

        // Command 0x43 with Mode true gives (0x86 | 1) = 0x87. Any command above 0x7F makes
        // Convert.ToByte throw OverflowException.
        byte commandByte = Convert.ToByte((packet.Command << 1) | Convert.ToInt32(packet.Mode));

        binaryWriter.Write(commandByte);
        binaryWriter.Write((byte)0);
        binaryWriter.Write(packet.Value);

        return memoryStream.ToArray();
    }
}
