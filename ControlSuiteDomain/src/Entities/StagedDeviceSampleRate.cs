/*
 * Holds an editable sample rate with its validity, and maps between display labels and rates in
 * hertz. Assigning Value rechecks the rate against the shared allowed-rate list and raises
 * ValidityChanged, so StagedDeviceSettings can update its combined validity.
 */
using System;

namespace ControlSuiteDomain.Entities
{
    public class StagedDeviceSampleRate : IStagedDeviceSetting
    {
        /// <summary>
        /// Starts at 250000 Hz and valid, which matches the allowed list.
        /// </summary>
        private int _sampleRate = 250000;
        private bool _isValid = true;

        public event EventHandler<bool>? ValidityChanged;

        public int Value
        {
            get => _sampleRate;
            set
            {
                _sampleRate = value;
                IsValid = IsSampleRateValid(value);
                ValidityChanged?.Invoke(this, IsValid);
            }
        }

        public bool IsValid
        {
            get => _isValid ;
            set
            {
                _isValid = value;
                ValidityChanged?.Invoke(this, _isValid);
            }
        }

        /// <summary>
        /// The uint cast turns a negative int into a large value that is not in the list, so such a
        /// value reads as invalid.
        /// </summary>
        private bool IsSampleRateValid(int sampleRate) => DeviceSettingValidityChecker.IsSampleRateValid((uint)sampleRate);

        public bool StringToIntConverter(string stringForm, out int output)
        {
            // Needs an exact, case-sensitive match on the label; any other text yields 0 and
            // false.
            switch (stringForm)
            {
                case "125kS/s": output = 125_000; return true;
                case "250kS/s": output = 250_000; return true;
                case "500kS/s": output = 500_000; return true;
                case "1000kS/s": output = 1_000_000; return true;
                default: output = 0; return false;
            }
        }

        public bool IntToStringConverter(int intForm, out string output)
        {
            switch (intForm)
            {
                case 125_000: output = "125kS/s"; return true;
                case 250_000: output = "250kS/s"; return true;
                case 500_000: output = "500kS/s"; return true;
                case 1_000_000: output = "1000kS/s"; return true;
                default: output = ""; return false;
            }
        }
    }
}
