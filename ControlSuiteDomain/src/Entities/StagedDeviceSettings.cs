/*
 * Groups the staged pressure, voltage and sample rate. It re-raises a combined validity whenever
 * any child reports a change, and builds a DeviceSettings from the current values.
 */
using System;

namespace ControlSuiteDomain.Entities
{
    public class StagedDeviceSettings
    {
        public StagedDevicePressure Pressure { get; } = new StagedDevicePressure();

        public StagedDeviceVoltage Voltage { get; } = new StagedDeviceVoltage();

        public StagedDeviceSampleRate SampleRate { get; } = new StagedDeviceSampleRate();

        public bool IsValid => Pressure.IsValid && Voltage.IsValid && SampleRate.IsValid;

        public event EventHandler<bool>? ValidityChanged;

        public StagedDeviceSettings()
        {
            Pressure.ValidityChanged += _onChildValidityChanged;
            Voltage.ValidityChanged += _onChildValidityChanged;
            SampleRate.ValidityChanged += _onChildValidityChanged;
        }

        /// <summary>
        /// Ignores the child's own flag and sends the combined IsValid, so one invalid child keeps
        /// the whole set invalid.
        /// </summary>
        private void _onChildValidityChanged(object? sender, bool e)
        {
            ValidityChanged?.Invoke(this, IsValid);
        }

        /// <summary>
        /// Copies the values without checking IsValid, and always sets the high current range.
        /// </summary>
        public DeviceSettings ToDeviceSettings()
        {
            return new DeviceSettings()
            {
                TargetPressure_Pa = Pressure.Value,
                TargetVoltage_mV = Voltage.Value,
                TargetSampleRate_Hz = (uint)SampleRate.Value,
                TargetCurrentRangeHigh = true,
            };
        }
    }
}
