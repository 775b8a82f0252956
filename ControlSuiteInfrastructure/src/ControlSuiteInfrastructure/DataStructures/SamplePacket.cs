/*
 * Immutable decoded sample packet. The header fields are copied as read, and PacketData holds the
 * converted samples. The only exception is Pressure_Pa, which the deserializer has already scaled.
 */
namespace ControlSuiteInfrastructure.DataStructures;

public class SamplePacket
{
    public byte FormatVersion { get; }
    public ushort SequenceNumber { get; }
    public ushort SampleRate_kHz { get; }

    public ushort CurrentRange_nA { get; }
    
    /// <summary>
    /// PacketDeserializer passes the raw header word divided by ten and truncated toward zero, so a
    /// raw 1234 arrives as 123 and a raw -15 as -1.
    /// </summary>
    public short Pressure_Pa { get; }
    public ushort ApsModeCode { get; }

    /// <summary>
    /// Taken from the top bit of the same header word whose low 15 bits give ApsModeCode.
    /// </summary>
    public bool LidOpen { get; }
    /// <summary>
    /// The raw payload byte count from the header, not the length of PacketData after conversion.
    /// </summary>
    public ushort PayloadSize_Bytes { get; }
    public float[] PacketData { get; }


    public SamplePacket(byte formatVersion, ushort sequenceNumber, ushort sampleRate_kHz, ushort currentRange_nA, short pressure_Pa, ushort apsModeCode,
        bool lidOpen, ushort packetDataLength, float[] packetData)
    {
        FormatVersion = formatVersion;
        SequenceNumber = sequenceNumber;
        SampleRate_kHz = sampleRate_kHz;
        CurrentRange_nA = currentRange_nA;
        Pressure_Pa = pressure_Pa;
        ApsModeCode = apsModeCode;
        LidOpen = lidOpen;
        PayloadSize_Bytes = packetDataLength;
        PacketData = packetData;
    }
}
