/*
 * Holds target device settings and checks them against fixed limits: pressure and voltage by
 * magnitude, and sample rate against an allowed list.
 */
using System;
using System.Collections.Generic;

namespace ControlSuiteDomain.Entities
{
    public class DeviceSettings
    {
        public int TargetVoltage_mV { get; set; }

        public int TargetPressure_Pa { get; set; }

        public bool TargetCurrentRangeHigh { get; set; }

        public uint TargetSampleRate_Hz { get; set; }

        /// <summary>
        /// TargetCurrentRangeHigh is not part of the check; the three other values must all pass.
        /// </summary>
        public bool IsValid => DeviceSettingValidityChecker.IsPressureValid(TargetPressure_Pa) && DeviceSettingValidityChecker.IsVoltageValid(TargetVoltage_mV) && DeviceSettingValidityChecker.IsSampleRateValid(TargetSampleRate_Hz);
    }

    public static class DeviceSettingValidityChecker
    {
        private const int MaxPressureMagnitude_Pa = 2500;
        private const int MaxVoltageMagnitude_mV = 2000;

        private static List<uint> AllowedSampleRates_Hz = [125000, 250000, 500000];


        /// <summary>
        /// The bound is inclusive, so -2500 and 2500 both pass; int.MinValue makes Math.Abs throw
        /// OverflowException instead of returning false.
        /// </summary>
        public static bool IsPressureValid(int pressure_Pa) => Math.Abs(pressure_Pa) <= MaxPressureMagnitude_Pa;

        public static bool IsVoltageValid(int voltage_mV) => Math.Abs(voltage_mV) <= MaxVoltageMagnitude_mV;

        public static bool IsSampleRateValid(uint sampleRate_Hz) => AllowedSampleRates_Hz.Contains(sampleRate_Hz);
    }
}
