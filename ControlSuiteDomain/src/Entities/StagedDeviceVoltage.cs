/*
 * Holds a staged voltage and whether DeviceSettingValidityChecker accepts it. Setting Value
 * recomputes validity, while assigning IsValid directly skips the check. Each assignment raises
 * ValidityChanged for listeners. The converters move between text and integer forms.
 */
using System;

namespace ControlSuiteDomain.Entities
{
    public class StagedDeviceVoltage : IStagedDeviceSetting
    {
        private int _voltage;
        private bool _isValid;

        public event EventHandler<bool>? ValidityChanged;

        /// <summary>
        /// Each set fires ValidityChanged twice: once from the IsValid setter and again here.
        /// </summary>
        public int Value
        {
            get => _voltage;
            set
            {
                _voltage = value;
                // Validity is recomputed even when the same voltage is set again.
                IsValid = VoltageIsValid(_voltage);
                ValidityChanged?.Invoke(this, IsValid);
            }
        }

        public bool IsValid
        {
            get => _isValid;
            // Raises on every assignment, even an unchanged one, and runs no range check.
            set
            {
                _isValid = value;
                ValidityChanged?.Invoke(this, _isValid);
            }
        }

        private bool VoltageIsValid(int voltage) => DeviceSettingValidityChecker.IsVoltageValid(voltage);

        /// <summary>
        /// An unparsable string yields false with the output set to 0.
        /// </summary>
        public bool StringToIntConverter(string stringForm, out int output)
        {
            if (int.TryParse(stringForm, out int result))
            {
                output = result;
                return true;
            }

            output = 0;
            return false;
        }

        /// <summary>
        /// Always returns true; only the string direction can fail.
        /// </summary>
        public bool IntToStringConverter(int intForm, out string output)
        {
            output = intForm.ToString();
            return true;
        }
    }
}
