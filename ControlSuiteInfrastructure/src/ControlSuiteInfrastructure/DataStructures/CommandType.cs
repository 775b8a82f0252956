/*
 * Command codes for the device's register-style protocol. The serializer packs a code into the
 * upper seven bits of one byte, so a code used as a command must stay at or below 0x7F. For
 * example, 0x43 with mode true becomes 0x87.
 */
namespace ControlSuiteInfrastructure.DataStructures;

public enum CommandType
{
    // Read/write
    SampleRate = 0x40,
    StartSampling = 0x42,
    ClampVoltage_mV = 0x43,
    PressureReading = 0x44,
    PressureSetpoint_dPa = 0x45,
    SignalCurrentRange_nA = 0x48,
    // Read only
    FirmwareVersionMajor = 0x49,
    FirmwareVersionMinor = 0x4A,
    Temperature = 0x4B,
    State = 0x4C,
    // Commands
    HardwareVersion = 0x4D,
    DfuMode = 0x4E,
    // Test commands
    StartOfSamplePacket = 0x4F,
    SteadyStateCount = 0x50,
    ConsecutiveDrift = 0x51,
    StepsThreshold = 0x52,
    ApsControl = 0x53,
}
