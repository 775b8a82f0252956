/*
 * Builds ready-to-send CommandPacket objects, one method per device request. The setters take a
 * signed 16-bit target, while the getters and plain commands take nothing. Each result goes to
 * IPacketRouter.SendCommandAsync, which matches the reply by command code.
 */
using ControlSuiteInfrastructure.DataStructures;

namespace ControlSuiteInfrastructure.Services.DeviceComms;

public interface ICommandPacketFactory
{
    /// <summary>
    /// The target must end up in the packet's two Value bytes, because CommandPacket rejects any
    /// other length.
    /// </summary>
    CommandPacket CreateSetClampVoltageCommand(short targetVoltage_mV);
    CommandPacket CreateGetClampVoltageCommand();
    CommandPacket CreateGetFirmwareVersionMajorCommand();
    CommandPacket CreateGetFirmwareVersionMinorCommand();
    CommandPacket CreateGetPressureReadingCommand();
    CommandPacket CreatePressureSetpointCommand(short targetPressure_Pa);
    CommandPacket CreateSignalCurrentRangeCommand(short targetCurrentRange_nA);
    CommandPacket CreateSignalSampleRateCommand(short targetSampleRate_kHz);
    CommandPacket CreateStartSamplingCommand();
    CommandPacket CreateStopSamplingCommand();
    CommandPacket CreateForceDeviceIntoDFUModeCommand();
}
