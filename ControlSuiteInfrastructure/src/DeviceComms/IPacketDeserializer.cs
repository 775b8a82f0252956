/*
 * Reads and decodes packets from an open serial port in a fixed order. The caller first reads one
 * type byte, then the rest of the header. For a sample packet it then reads the payload length
 * taken from GetSamplePacketPayloadSize, and finally deserializes the whole buffer.
 */
using System.IO.Ports;
using ControlSuiteInfrastructure.DataStructures;

namespace ControlSuiteInfrastructure.Services.DeviceComms;

public interface IPacketDeserializer
{
    CommandPacket DeserializeCommandPacket(byte[] packetBytes);
    SamplePacket DeserializeSamplePacket(byte[] packetBytes);
    Task ReceiveBytesAsync(SerialPort serialPort, int numBytesToRead, byte[] buffer, int offset);
    Task<PacketType> ReceivePacketTypeAsync(SerialPort serialPort, byte[] packetBytes);

    int GetSamplePacketPayloadSize(byte[] samplePacketHeaderBytes);

    public enum PacketType
    {
        CommandPacketType = 0,
        SamplePacketType = 1
    }
}
