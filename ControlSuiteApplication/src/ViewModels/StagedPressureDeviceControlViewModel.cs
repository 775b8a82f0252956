/*
 * Binds a pressure text box and its button to the pressure part of the staged device settings.
 * Typed text is parsed by the staged pressure's converter and written back into it, so the staged
 * object holds the candidate value and its validity. Device setting changes overwrite the
 * displayed text with the device's target pressure. Recording state changes enable or lock the
 * entry. The button view model is passed in and only exposed, not configured here.
 */
using System;
using System.ComponentModel;
using ControlSuiteApplication.ViewModels.DeviceControls;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ReactiveUI;

namespace ControlSuiteApplication.ViewModels
{
    public class StagedPressureDeviceControlViewModel : IStagedTextBoxWithButtonDeviceControlViewModel
    {
        private StagedDevicePressure _stagedDevicePressure;
        private IDevice _device;
        private IRecordingDetails _recordingDetails;
        /// <summary>
        /// Holds the raw text as typed, kept even when it does not parse, so the box shows what the
        /// user entered.
        /// </summary>
        private string _enteredValue;

        private void _recordingStateChangedHandler(object? sender, EventArgs e)
        {
            // Paused and not-recording allow editing, while in-progress and saving lock it.
            // StartingRecording and other unlisted states leave IsEnabled unchanged.
            switch (_recordingDetails.CurrentRecordingState)
            {
                case RecordingState.RecordingPaused:
                    IsEnabled = true;
                    PropertyChanged?.Invoke(this, new(nameof(IsEnabled)));
                    break;
                case RecordingState.RecordingInProgress:
                case RecordingState.Saving:
                    IsEnabled = false;
                    PropertyChanged?.Invoke(this, new(nameof(IsEnabled)));
                    break;
                case RecordingState.NotInRecording:
                    IsEnabled = true;
                    PropertyChanged?.Invoke(this, new(nameof(IsEnabled)));
                    break;
            }
        }

        private void _deviceSettingsChangedHandler(object? sender, DeviceSettings deviceSettings)
        {
            // Only the text is replaced from the device's target. Validity is copied from the
            // staged pressure object as it currently stands.
            _enteredValue = deviceSettings.TargetPressure_Pa.ToString();
            IsValid = _stagedDevicePressure.IsValid;
            PropertyChanged?.Invoke(this, new(nameof(EnteredValue)));
            PropertyChanged?.Invoke(this, new(nameof(IsValid)));
        }

        public string Unit { get; set; }

        public bool IsValid { get; private set; }

        public bool IsEnabled { get; private set; } = true;
        
        public StagedPressureDeviceControlViewModel(IBrirorexTextButtonViewModel textButtonViewModel, StagedDeviceSettings stagedDeviceSettings, IDevice device, IRecordingDetails recordingDetails)
        {
            _stagedDevicePressure = stagedDeviceSettings.Pressure;
            // Initial text and validity come from the staged object, so a view model created after
            // earlier edits shows the staged value.
            _enteredValue = _stagedDevicePressure.Value.ToString();
            IsValid = _stagedDevicePressure.IsValid;
            PropertyChanged?.Invoke(this, new(nameof(IsValid)));
            InvalidEntryString = "Please enter a valid pressure between +/- 2500 Pa";
            Heading = "Pressure";
            Unit = "Pa";
            _device = device;
            _device.DeviceSettingsChanged += _deviceSettingsChangedHandler;
            _recordingDetails = recordingDetails;
            _recordingDetails.RecordingStateChanged += _recordingStateChangedHandler;
            TextButtonViewModel = textButtonViewModel;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        public string InvalidEntryString { get; set; }
        public string Heading { get; set; }

        /// <summary>
        /// Reads the staged value, which keeps the last parsed number when later text fails to
        /// parse.
        /// </summary>
        public int IntValue => _stagedDevicePressure.Value;
        public string EnteredValue
        {
            get => _enteredValue;
            set
            {
                _enteredValue = value;
                // On a successful parse the staged value is updated and validity is taken from the
                // staged object's own IsValid. On failure, for example "abc", both validity flags
                // are forced false and the staged Value is left as it was.
                if (_stagedDevicePressure.StringToIntConverter(value, out int intVal))
                {
                    _stagedDevicePressure.Value = intVal;
                    IsValid = _stagedDevicePressure.IsValid;
                    PropertyChanged?.Invoke(this, new(nameof(IsValid)));
                }
                else
                {
                    IsValid = false;
                    // Setting the staged object's flag too keeps its IsValid false while its Value
                    // still holds the last parsed number.
                    _stagedDevicePressure.IsValid = false;
                    PropertyChanged?.Invoke(this, new(nameof(IsValid)));
                }
                PropertyChanged?.Invoke(this, new(nameof(EnteredValue)));
            }
        }
        
        public IBrirorexTextButtonViewModel TextButtonViewModel { get; }
    }
}
