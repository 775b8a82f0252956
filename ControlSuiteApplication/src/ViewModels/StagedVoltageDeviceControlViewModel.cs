/*
 * Binds the voltage text box to the voltage part of the staged device settings, following the
 * pressure control's pattern but with no button and no device subscription. Entered text is parsed
 * by the staged voltage's converter. Success updates the staged value and validity; failure marks
 * it invalid and keeps the previous number. Recording state toggles IsEnabled.
 */
using System;
using System.ComponentModel;
using ControlSuiteApplication.ViewModels.DeviceControls;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;

namespace ControlSuiteApplication.ViewModels
{
    public class StagedVoltageDeviceControlViewModel : IStagedTextBoxDeviceControl
    {
        private StagedDeviceVoltage _stagedDeviceVoltage;
        private IRecordingDetails _recordingDetails;
        private string _enteredValue;


        private void _recordingStateChangedHandler(object? sender, EventArgs e)
        {
            // Paused and not-recording share one branch here. StartingRecording and other unlisted
            // states leave IsEnabled as it is.
            switch (_recordingDetails.CurrentRecordingState)
            {
                case RecordingState.RecordingPaused:
                case RecordingState.NotInRecording:
                    IsEnabled = true;
                    PropertyChanged?.Invoke(this, new(nameof(IsEnabled)));
                    break;
                case RecordingState.RecordingInProgress:
                case RecordingState.Saving:
                    IsEnabled = false;
                    PropertyChanged?.Invoke(this, new(nameof(IsEnabled)));
                    break;
            }
        }

        public string Unit { get; set; }

        public bool IsValid { get; private set; }

        /// <summary>
        /// Has a public setter, so code outside can change it without any PropertyChanged
        /// notification.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        public StagedVoltageDeviceControlViewModel(StagedDeviceSettings stagedDeviceSettings, IRecordingDetails recordingDetails)
        {
            _stagedDeviceVoltage = stagedDeviceSettings.Voltage;
            // Seeded from the staged object. Nothing in this class refreshes the text when the
            // device's settings change.
            _enteredValue = _stagedDeviceVoltage.Value.ToString();
            IsValid = _stagedDeviceVoltage.IsValid;
            PropertyChanged?.Invoke(this, new(nameof(IsValid)));
            InvalidEntryString = "Please enter a valid voltage between +/- 2000 mV";
            Heading = "Voltage";
            Unit = "mV";
            _recordingDetails = recordingDetails;
            _recordingDetails.RecordingStateChanged += _recordingStateChangedHandler;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        public string InvalidEntryString { get; set; }
        public string Heading { get; set; }

        public int IntValue => _stagedDeviceVoltage.Value;
        public string EnteredValue
        {
            get => _enteredValue;
            set
            {
                _enteredValue = value;
                // A failed parse leaves _stagedDeviceVoltage.Value at its last parsed number while
                // forcing both validity flags false. IntValue and the text can therefore disagree
                // until valid text is entered.
                if (_stagedDeviceVoltage.StringToIntConverter(value, out int intVal))
                {
                    _stagedDeviceVoltage.Value = intVal;
                    IsValid = _stagedDeviceVoltage.IsValid;
                    PropertyChanged?.Invoke(this, new(nameof(IsValid)));
                }
                else
                {
                    IsValid = false;
                    _stagedDeviceVoltage.IsValid = false;
                    PropertyChanged?.Invoke(this, new(nameof(IsValid)));
                }
                // Raised after the validity notification, for valid and invalid input alike.
                PropertyChanged?.Invoke(this, new(nameof(EnteredValue)));

            }
        }
    }
}
