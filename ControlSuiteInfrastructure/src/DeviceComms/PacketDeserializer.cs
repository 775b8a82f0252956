/*
 * Decodes the device's binary frames and reads them off a serial port. ReceivePacketTypeAsync
 * takes the first byte, and ReceiveBytesAsync fills the rest of the header and the payload at
 * given offsets in one shared buffer. GetSamplePacketPayloadSize reads just the length field so
 * the caller can size and fill that buffer before DeserializeSamplePacket parses it. Sample
 * payload bytes go through the injected converter. The two read methods translate a cancelled read
 * into SerialPortClosedException, which the router treats as a disconnect.
 */
using System.IO.Ports;
using ControlSuiteInfrastructure.DataStructures;

namespace ControlSuiteInfrastructure.Services.DeviceComms;

public class PacketDeserializer : IPacketDeserializer
{
    private IAdcToSampleConverter _adcToSampleConverter;

    public PacketDeserializer(IAdcToSampleConverter adcToSampleConverter)
    {
        _adcToSampleConverter = adcToSampleConverter;
    }

    public CommandPacket DeserializeCommandPacket(byte[] packetBytes)
    {
        using var memoryStream = new MemoryStream(packetBytes);
        using var binaryReader = new BinaryReader(memoryStream);
        // Byte 0 packs the command into bits 1–7 and the mode into bit 0. For example, 0x87 gives
        // command 0x43 and mode true, and byte 1 is padding.
        var commandRaw = binaryReader.ReadByte();
        binaryReader.ReadByte(); // Skip the zero byte
        var command = Convert.ToUInt16(commandRaw >> 1);
        var mode = Convert.ToBoolean(commandRaw & 0b00000001);
        var value = new byte[2];
        binaryReader.Read(value, 0, 2);

        return new CommandPacket(command, mode, value);
    }

    public SamplePacket DeserializeSamplePacket(byte[] packetBytes)
    {
        using var memoryStream = new MemoryStream(packetBytes);
        using var binaryReader = new BinaryReader(memoryStream);
        var formatVersion = binaryReader.ReadByte();
        binaryReader.ReadByte(); // Skip the zero byte
        // BinaryReader reads each 16-bit field little-endian, so the low byte comes first on the
        // wire.
        ushort sequenceNumber = binaryReader.ReadUInt16();
        ushort sampleRate = binaryReader.ReadUInt16();
        ushort currentRange = binaryReader.ReadUInt16();
        short pressure = binaryReader.ReadInt16();
        binaryReader.ReadUInt16(); // ADU Phase/Framed
        ushort apsModeAndLidOpen = binaryReader.ReadUInt16();
        // The low 15 bits are the mode code and the top bit is the lid flag. For example, 0x8003
        // gives code 3 with the lid open.
        ushort apsModeCode = (ushort)(apsModeAndLidOpen & 0x7FFF);
        var lidOpen = Convert.ToBoolean(apsModeAndLidOpen >> 15);
        var packetDataLength = binaryReader.ReadUInt16();
        // ReadBytes returns a shorter array if the buffer ends early. The router sizes the buffer
        // to at least header plus payload.
        var rawPacketData = binaryReader.ReadBytes(packetDataLength);
        var packetData = _adcToSampleConverter.ConvertToSamples(rawPacketData, currentRange);

        // Dividing by 10f and casting truncates toward zero, so the device value is reduced to a
        // tenth.
        return new SamplePacket(formatVersion, sequenceNumber, sampleRate, currentRange,
            (short)(pressure / 10f), apsModeCode, lidOpen, packetDataLength, packetData);
    }

    // This is a 'fast' way to get the payload from a sample packet.
    // It avoids having to deserialize the sample packet only to read its data length header field
    public int GetSamplePacketPayloadSize(byte[] samplePacketHeaderBytes)
    {
        using var memoryStream = new MemoryStream(samplePacketHeaderBytes);
        using var binaryReader = new BinaryReader(memoryStream);
        // Skips the first 14 header bytes: version, padding and six 16-bit words. This lands on
        // the same length field DeserializeSamplePacket reads. For example, bytes 0x00 0x04 there
        // give 1024, and the result is never negative.
        binaryReader.ReadBytes(14);
        return binaryReader.ReadUInt16();
    }

    public async Task<IPacketDeserializer.PacketType> ReceivePacketTypeAsync(SerialPort serialPort,
        byte[] packetBytes)
    {
        try
        {
            // Keeps retrying until one byte is actually read, pausing 5 ms after each empty read.
            while (serialPort.Read(packetBytes, 0, 1) == 0)
                await Task.Delay(5);
        }
        catch (OperationCanceledException)
        {
            throw new SerialPortClosedException();
        }

        // 0x9E is also what the command encoding gives StartOfSamplePacket (0x4F) with mode false.
        // Every other first byte is taken as a command packet.
        bool packetIsSampleType = packetBytes[0] == 0x9E;

        if (packetIsSampleType) return IPacketDeserializer.PacketType.SamplePacketType;

        return IPacketDeserializer.PacketType.CommandPacketType;
    }

    public async Task ReceiveBytesAsync(SerialPort serialPort, int numBytesToRead, byte[] buffer, int offset)
    {
        var bytesRead = 0;
        while (bytesRead < numBytesToRead)
        {
            try
            {
                // Partial reads are appended at offset plus the bytes read so far until the count
                // is met, so a count of zero returns at once. The delay only applies while nothing
                // at all has arrived.
                bytesRead += serialPort.Read(buffer, offset + bytesRead, numBytesToRead - bytesRead);
                if (bytesRead == 0) await Task.Delay(5);
            }
            catch (OperationCanceledException)
            {
                throw new SerialPortClosedException();
            }
        }
    }
}

/// <summary>
/// Raised in place of a cancelled read so callers can treat it as the port going away.
/// </summary>
public class SerialPortClosedException : Exception
{
    public SerialPortClosedException()
    {
    }
}
