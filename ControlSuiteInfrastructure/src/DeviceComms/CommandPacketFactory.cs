/*
 * Builds the CommandPacket for each device command from three parts: a type code from CommandType,
 * a flag that is true for commands that set a value and false for queries, and a two-byte payload.
 * Setters check their argument first and throw ArgumentException before any packet exists. Queries
 * carry two zero bytes. Values go into the payload through BitConverter, so they are in the
 * platform's byte order.
 */
using ControlSuiteInfrastructure.DataStructures;
using System;
using System.Buffers;
using System.Linq;

namespace ControlSuiteInfrastructure.Services.DeviceComms
{
    public class CommandPacketFactory : ICommandPacketFactory
    {
        public CommandPacket CreateStartSamplingCommand()
        {
            
            return new CommandPacket(Convert.ToUInt16(CommandType.StartSampling), true, BitConverter.GetBytes((UInt16)1));
        }

        public CommandPacket CreateStopSamplingCommand()
        {
            // Stopping uses the same StartSampling command type as starting; only the payload
            // differs, 0 here against 1 there.
            return new CommandPacket(Convert.ToUInt16(CommandType.StartSampling), true, BitConverter.GetBytes((UInt16)0));
        }

        public CommandPacket CreateGetFirmwareVersionMajorCommand()
        {
            return new CommandPacket(Convert.ToUInt16(CommandType.FirmwareVersionMajor), false, new byte[2]);
        }

        public CommandPacket CreateGetFirmwareVersionMinorCommand()
        {
            return new CommandPacket(Convert.ToUInt16(CommandType.FirmwareVersionMinor), false, new byte[2]);
        }

        public CommandPacket CreateGetPressureReadingCommand()
        {
            return new CommandPacket(Convert.ToUInt16(CommandType.PressureReading), false, new byte[2]);
        }

        public CommandPacket CreateSetClampVoltageCommand(short targetStandardVoltage_mV)
        {
            if (targetStandardVoltage_mV > 2000 || targetStandardVoltage_mV < -2000)
            {
                throw new ArgumentException("targetStandardVoltage_mV must be between 2000mV and -2000mV");
            }

            // The device takes clamp voltage with the opposite sign, and SendGetClampVoltageAsync
            // in Device flips readings back. For example, +1500 mV goes out as -1500.
            short voltageForDevice = (short)(-1 * targetStandardVoltage_mV);


            return new CommandPacket(Convert.ToUInt16(CommandType.ClampVoltage_mV), true, BitConverter.GetBytes(voltageForDevice));
        }

        public CommandPacket CreateGetClampVoltageCommand()
        {
            return new CommandPacket(Convert.ToUInt16(CommandType.ClampVoltage_mV), false, new byte[2]);
        }

        public CommandPacket CreatePressureSetpointCommand(short targetPressure_Pa)
        {
            // Convert from Pa to dPa
            short targetPressureForDevice = (short)(targetPressure_Pa * 10);

            // The check is on the Pa value, and the dPa result above is only used once it passes.
            // At the limit, 3000 Pa becomes 30000 dPa, which still fits in a short (max 32767).
            if (targetPressure_Pa > 3000 || targetPressure_Pa < -3000)
            {
                throw new ArgumentException("targetPressure_Pa must be between 3000Pa and -3000Pa");
            }

            return new CommandPacket(Convert.ToUInt16(CommandType.PressureSetpoint_dPa), true, BitConverter.GetBytes(targetPressureForDevice));
        }

        public CommandPacket CreateSignalCurrentRangeCommand(short targetCurrentRange_nA)
        {
            // Current range must be 20 or 200
            if (targetCurrentRange_nA != 20 && targetCurrentRange_nA != 200)
            {
                throw new ArgumentException($"Invalid target current range: {targetCurrentRange_nA}");
            }

            return new CommandPacket(Convert.ToUInt16(CommandType.SignalCurrentRange_nA), true, BitConverter.GetBytes(targetCurrentRange_nA));
        }

        public CommandPacket CreateForceDeviceIntoDFUModeCommand()
        {
            // {1, 0} is the value 1 written low byte first.
            return new CommandPacket(Convert.ToUInt16(CommandType.DfuMode), true, new byte[] {1, 0});
        }
        public CommandPacket CreateSignalSampleRateCommand(short targetSampleRate_kHz)
        {
            // Only these exact values pass. Device sends its Hz rate divided by 1000, so 250000 Hz
            // arrives here as 250.
            int[] acceptedSampleRates = new int[] {4000, 2000, 1000, 500, 250, 125};

            if (!acceptedSampleRates.Contains(targetSampleRate_kHz))
            {
                throw new ArgumentException($"Invalid target sample rate: {targetSampleRate_kHz}");
            }

            return new CommandPacket(Convert.ToUInt16(CommandType.SampleRate), true, BitConverter.GetBytes(targetSampleRate_kHz));
        }
    }
}
