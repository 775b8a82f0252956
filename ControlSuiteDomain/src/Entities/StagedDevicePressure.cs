/*
 * Holds an editable pressure value. Each assignment recomputes its validity with the shared
 * pressure check and raises ValidityChanged. It also provides converters between text and int.
 */
using System;

namespace ControlSuiteDomain.Entities
{
    public class StagedDevicePressure : IStagedDeviceSetting
    {
        private int _pressure;
        private bool _isValid;

        public event EventHandler<bool>? ValidityChanged;

        public int Value
        {
            get => _pressure;
            set
            {
                _pressure = value;
                // Validity is computed only here, so before the first assignment IsValid keeps its
                // default of false.
                IsValid = PressureIsValid(_pressure);
                ValidityChanged?.Invoke(this, IsValid);
            }
        }

        public bool IsValid
        {
            get => _isValid;
            set
            {
                _isValid = value;
                ValidityChanged?.Invoke(this, _isValid);
            }
        }

        private bool PressureIsValid(int pressure) => DeviceSettingValidityChecker.IsPressureValid(pressure);

        /// <summary>
        /// Only parses the text and does not check the range; on failure output is 0 and false is
        /// returned.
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

        public bool IntToStringConverter(int intForm, out string output)
        {
            output = intForm.ToString();
            return true;
        }
    }
}
