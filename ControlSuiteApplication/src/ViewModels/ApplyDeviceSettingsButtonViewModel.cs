/*
 * Drives the caption and enabled state of the button that applies staged device settings. The
 * constructor subscribes to events from the staged settings, the recording details and the device,
 * takes its click command from an update-settings action built by the factory, then runs the
 * connection handler once so the starting state matches the current connection. Most handlers end
 * by recomputing IsEnabled through _deviceSettingsUpdatable and raising PropertyChanged. The
 * firmware-update handler can only switch the button off. ButtonText moves between "Apply",
 * "Saving..." and "Disconnected" according to connection and recording state.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;
using ControlSuiteApplication.UseCases;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.ValueObjects;

namespace ControlSuiteApplication.ViewModels
{
    public class ApplyDeviceSettingsButtonViewModel : IBrirorexTextButtonViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Its IsValid is one of the conditions checked in _deviceSettingsUpdatable, and its
        /// ValidityChanged event triggers a recompute.
        /// </summary>
        private readonly StagedDeviceSettings _stagedDeviceSettings;
        private readonly IRecordingDetails _recordingDetails;
        private readonly IDevice _device;

        /// <summary>
        /// Ignored while disconnected or timed out so the "Disconnected" text set by the connection
        /// handler is not overwritten.
        /// </summary>
        private void _recordingStateChangedHandler(object sender, EventArgs e)
        {
            if (_device.ConnectionState == ConnectionStatusType.Disconnected || _device.ConnectionState == ConnectionStatusType.TimedOut)
            {
                return;
            }

            // While saving, the caption shows "Saving...". Any other recording state restores
            // "Apply".
            if (_recordingDetails.CurrentRecordingState == RecordingState.Saving)
            {
                ButtonText = "Saving...";
                PropertyChanged?.Invoke(this, new(nameof(ButtonText)));
            }
            else
            {
                ButtonText = "Apply";
                PropertyChanged?.Invoke(this, new(nameof(ButtonText)));
            }

            IsEnabled = _deviceSettingsUpdatable();
            PropertyChanged?.Invoke(this, new(nameof(IsEnabled)));
        }

        /// <summary>
        /// Only ever disables. When inProgress is false, IsEnabled keeps its current value and the
        /// notification is still raised, so the button stays off until another handler recomputes
        /// it.
        /// </summary>
        private void _deviceFirmwareUpdateInProgressHandler(object sender,  bool inProgress)
        {
            if (inProgress)
            {
                IsEnabled = false;
            }

            PropertyChanged?.Invoke(this, new(nameof(IsEnabled)));
        }

        private void _connectionStatusChangedHandler(object sender, ConnectionStatusType newStatus)
        {
            // TimedOut and other statuses leave ButtonText unchanged. IsEnabled is still
            // recomputed below, and it comes out false for any status other than Connected.
            switch (newStatus)
            {
                case ConnectionStatusType.Connected:
                    // Passing null and false is harmless because that handler ignores both
                    // arguments and just recomputes IsEnabled from current state.
                    _stagedDeviceSettingValidityChangedHandler(null, false);
                    ButtonText = "Apply";
                    PropertyChanged?.Invoke(this, new(nameof(ButtonText)));
                    break;
                case ConnectionStatusType.Disconnected:
                    ButtonText = "Disconnected";
                    PropertyChanged?.Invoke(this, new(nameof(ButtonText)));
                    break;
                default:
                    break;
            }
            IsEnabled = _deviceSettingsUpdatable();
            PropertyChanged?.Invoke(this, new(nameof(IsEnabled)));
        }

        /// <summary>
        /// True only when the staged settings are valid, the device is Connected, the APS status is
        /// operational, and recording is not saving, starting or in progress. For example, a
        /// Connected device with valid settings, operational APS and RecordingPaused gives true,
        /// but the same with RecordingInProgress gives false.
        /// </summary>
        private bool _deviceSettingsUpdatable()
        {
            return _stagedDeviceSettings.IsValid && _device.ConnectionState == ConnectionStatusType.Connected && _device.ApsStatus.IsOperational() &&
                _recordingDetails.CurrentRecordingState != RecordingState.Saving &&
                _recordingDetails.CurrentRecordingState != RecordingState.StartingRecording &&
                _recordingDetails.CurrentRecordingState != RecordingState.RecordingInProgress;
        }

        private void _apsStatusChangedHandler(object sender, ApsStatusCodes apsStatus)
        {
            IsEnabled = _deviceSettingsUpdatable();
            PropertyChanged?.Invoke(this, new(nameof(IsEnabled)));
        }

        private void _stagedDeviceSettingValidityChangedHandler(object sender, bool newValue)
        {
            IsEnabled = _deviceSettingsUpdatable();
            PropertyChanged?.Invoke(this, new(nameof(IsEnabled)));
        }
        
        /// <summary>
        /// All subscriptions are attached before the initial state is computed, so the seeding call
        /// below can already rely on every field being set.
        /// </summary>
        public ApplyDeviceSettingsButtonViewModel(StagedDeviceSettings stagedDeviceSettings, 
            IUpdateDeviceSettingsActionFactory actionFactory, 
            IRecordingDetails recordingDetails,
            IDevice device)
        {
            _stagedDeviceSettings = stagedDeviceSettings;
            _stagedDeviceSettings.ValidityChanged += _stagedDeviceSettingValidityChangedHandler;
            _recordingDetails = recordingDetails;
            _recordingDetails.RecordingStateChanged += _recordingStateChangedHandler;
            _device = device;
            _device.ConnectionStatusChanged += _connectionStatusChangedHandler;
            _device.FirmwareUpdateProgressChanged += _deviceFirmwareUpdateInProgressHandler;
            _device.ApsStatusChanged += _apsStatusChangedHandler;

            var action = actionFactory.CreateUpdateDeviceSettingsAction();
            ClickAction = action.UpdateDeviceSettingsCommand;

            // Seeds ButtonText and IsEnabled from the current connection. Only Connected or
            // Disconnected set a caption, so for other statuses ButtonText stays unset until a
            // later event.
            _connectionStatusChangedHandler(null, _device.ConnectionState);

        }

     /// <summary>
     /// These setters are public, but assignments made from outside raise no PropertyChanged.
     /// </summary>
     public string ButtonText { get; set; }
     public ICommand? ClickAction { get; set; }
     public bool IsEnabled { get; set; }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
