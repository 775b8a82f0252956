/*
 * Holds per-user targets, directory paths and electrolyte choices, starting with a list that holds
 * only the default electrolyte, which is also selected.
 */
using System.Collections.Generic;

namespace ControlSuiteDomain.Entities.Users
{
    public class UserSettings
    {
        private string _defaultElectrolyteType = "Belvonia Measurement Electrolyte (ME)";

        public UserSettings(string currentOutputDirectoryPath)
        {
            CurrentOutputDirectoryPath = currentOutputDirectoryPath;
            ElectrolyteTypes = [_defaultElectrolyteType];
            SelectedElectrolyteType = _defaultElectrolyteType;
        }

        public int TargetVoltage_mV { get; set; }

        public int TargetPressure_Pa { get; set; }

        public uint TargetSampleRate_Hz { get; set; }

        public bool TargetCurrentRangeIsHigh { get; set; }

        /// <summary>
        /// The constructor does not set this, so it stays null until assigned; the numeric targets
        /// start at zero and the range flag at false.
        /// </summary>
        public string? CurrentWorkingDirectoryPath { get; set; }

        public string? CurrentOutputDirectoryPath { get; set; }

        public IList<string> ElectrolyteTypes { get; set; }

        public string SelectedElectrolyteType { get; set; }

        public string DefaultElectrolyteType => _defaultElectrolyteType;
    }
}
