/*
 * Backs the advanced user settings dialog. It offers three sample rates, writes a newly chosen
 * rate into the staged device settings, and then asks the update action to apply the staged
 * settings to the device. Whether a rate can be chosen is worked out again whenever staged
 * validity, recording state, connection status or firmware update progress changes, with each
 * handler calling _deviceSettingsUpdatable. It also shows the firmware version, refreshed on
 * reconnection, and a message while firmware is being updated. The Done button closes the dialog
 * through the prompt it is given.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using ControlSuiteApplication.UseCases;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.ValueObjects;
using DraroBex.DialogWindowPrompts;

namespace ControlSuiteApplication.ViewModels.DialogWindows.AdvancedUserSettings
{
    public class EditUserSettingsDialogViewModel : IEditUserSettingsDialogViewModel
    {

        private SampleRates _selectedSampleRate;
        private bool _sampleRateSelectionIsEnabled;
        private readonly StagedDeviceSettings _stagedDeviceSettings;
        private readonly StagedDeviceSampleRate _stagedDeviceSampleRate;
        private readonly IUpdateDeviceSettingsAction _updateDeviceSettingsAction;
        private readonly IRecordingDetails _recordingDetails;
        private readonly IDevice _device;
        public event PropertyChangedEventHandler PropertyChanged;
        
        public List<SampleRates> AvailableSampleRates { get; }

        /// <summary>
        /// The setter always stores and announces the value, but only stages it and triggers a
        /// device update when it differs from the staged rate. Re-selecting the current rate, or
        /// the constructor's first assignment when it already matches the staged rate, sends
        /// nothing.
        /// </summary>
        public SampleRates SelectedSampleRate
        {
            get => _selectedSampleRate; set
            {
                _selectedSampleRate = value;
                if (_stagedDeviceSampleRate.Value != value.ToInt())
                {
                    _stagedDeviceSampleRate.Value = value.ToInt();
                    // The returned Task is not awaited, so the setter returns before the device
                    // update completes.
                    _updateSettings();
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedSampleRate)));
            }
        }

        public bool SampleRateSelectionIsEnabled { get => _sampleRateSelectionIsEnabled;
            set
            {
                _sampleRateSelectionIsEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SampleRateSelectionIsEnabled)));
            }
        }

        public IRecordingDetailsDirectoryBoxViewModel OutputDirectoryBoxViewModel { get; }

        public IBrirorexTextButtonViewModel DoneButtonViewModel { get; }
        public IBrirorexTextButtonViewModel UpdateFirmwareButtonViewModel { get; }
        public string FirmwareInformationMessage { get; private set; }
        public string FirmwareVersionMessage { get; private set; }
        public bool IsUpdateInProgress { get; private set; }

        public EditUserSettingsDialogViewModel(StagedDeviceSettings stagedDeviceSettings,
            IButtonViewModelFactory buttonViewModelFactory, 
            IRecordingDetailsDirectoryBoxViewModel outputDirectoryBoxViewModel,
            IDialogWindowPrompt dialogWindowPrompt,
            IUpdateDeviceSettingsActionFactory updateDeviceSettingsActionFactory,
            IRecordingDetails recordingDetails, IDevice device)
        {
            AvailableSampleRates = new List<SampleRates>
            {
                SampleRates.Rate125KSps,
                SampleRates.Rate250KSps,
                SampleRates.Rate500KSps
            };
            
            _stagedDeviceSettings = stagedDeviceSettings;
            _stagedDeviceSettings.ValidityChanged += _stagedDeviceSettingValidityChangedHandler;
            _stagedDeviceSampleRate = stagedDeviceSettings.SampleRate;
            _recordingDetails = recordingDetails;
            _recordingDetails.RecordingStateChanged += _recordingStateChangedHandler;
            _device = device;
            _device.ConnectionStatusChanged += _connectionStatusChangedHandler;
            _device.FirmwareUpdateProgressChanged += _firmwareUpdateProgressChangedHandler;
            // One update action is created per dialog and reused for every rate change.
            _updateDeviceSettingsAction = updateDeviceSettingsActionFactory.CreateUpdateDeviceSettingsAction();
            
            //because this view is a pop-up, will need the dialogWindowPrompt to control when it closes
            DoneButtonViewModel = buttonViewModelFactory.CreateDialogWindowDoneButtonViewModel(dialogWindowPrompt);
            UpdateFirmwareButtonViewModel = buttonViewModelFactory.CreateUpdateFirmwareButtonViewModel();
            OutputDirectoryBoxViewModel = outputDirectoryBoxViewModel;
            // Assigned through the property only after the update action exists, because the
            // setter may call it; the device's rate in Hz is converted to a SampleRates value.
            SelectedSampleRate = device.DeviceSettings.TargetSampleRate_Hz.UintToSampleRate();
            FirmwareVersionMessage = $"Version {_device.FirmwareVersion}";
            // Set on the field, so no PropertyChanged is raised for the initial value.
            _sampleRateSelectionIsEnabled = _deviceSettingsUpdatable();
        }

        private async Task _updateSettings()
        {
            await _updateDeviceSettingsAction.UpdateDeviceSettingsAsync();
        }

        /// <summary>
        /// Each handler recomputes the whole rule instead of using the event's value, so all
        /// conditions are checked together.
        /// </summary>
        private void _stagedDeviceSettingValidityChangedHandler(object sender, bool newValue)
        {
            SampleRateSelectionIsEnabled = _deviceSettingsUpdatable();
        }

        
        /// <summary>
        /// Changes are allowed only for valid staged settings, a connected device, no firmware update
        /// and no recording starting, running or stopping.
        /// </summary>
        private bool _deviceSettingsUpdatable() =>
            !IsUpdateInProgress &&
            _stagedDeviceSettings.IsValid &&
            _device.ConnectionState == ConnectionStatusType.Connected &&
            _recordingDetails.CurrentRecordingState != RecordingState.Saving &&
            _recordingDetails.CurrentRecordingState != RecordingState.RecordingInProgress &&
            _recordingDetails.CurrentRecordingState != RecordingState.StartingRecording;
        
        private void _recordingStateChangedHandler(object sender, System.EventArgs e)
        {
            SampleRateSelectionIsEnabled = _deviceSettingsUpdatable();
        }

        private void _firmwareUpdateProgressChangedHandler(object sender, bool currentStatus)
        {
            // A true status means an update has started.
            if (currentStatus)
            {
                // When the update ends only the message is kept; IsUpdateInProgress drops back
                // and the selection is worked out again.
                IsUpdateInProgress = true;
                FirmwareInformationMessage = $"Updating Firmware. Do not disconnect device...";
                // hard locks out the sample rate selection listbox during firmware updates
                SampleRateSelectionIsEnabled = false;
            }
            else
            {
                // IsUpdateInProgress is cleared before recomputing, because
                // _deviceSettingsUpdatable returns false while it is set.
                IsUpdateInProgress = false;
                SampleRateSelectionIsEnabled = _deviceSettingsUpdatable();
            }

            // Both notifications are raised whichever branch ran.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUpdateInProgress)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FirmwareInformationMessage)));
        }

        /// <summary>
        /// The version text is only refreshed on connection; on disconnect the last version stays
        /// shown, while the connection check disables selection.
        /// </summary>
        private void _connectionStatusChangedHandler(object sender, ConnectionStatusType newState)
        {
            if (newState == ConnectionStatusType.Connected)
            {
                FirmwareVersionMessage = $"Version " +_device.FirmwareVersion;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FirmwareVersionMessage)));
            }
            SampleRateSelectionIsEnabled = _deviceSettingsUpdatable();
        }
    }
}
