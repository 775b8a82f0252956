using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteApplication.UseCases.Update_Firmware;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace ControlSuiteApplication.ViewModels
{
    /// <summary>
    /// Disabled while a firmware update is running and whenever the device is not connected. It is
    /// also disabled while loading, recording or saving.
    /// </summary>
    public class UpdateFirmwareButtonViewModel : IBrirorexTextButtonViewModel
    {
        private bool _isEnabled;
		private bool _isUpdateInProgress;
		private readonly IRecordingDetails _recordingDetails;
		private readonly IDevice _device;

		/// <summary>
		/// True means an update is in progress. When it ends, the button is enabled again only if
		/// the device is connected and the recording state allows an update.
		/// </summary>
		private void _firmwareUpdateProgressChangedHandler(object? sender, bool currentStatus)
		{
			_isUpdateInProgress = currentStatus;
			if (currentStatus == true)
			{
				IsEnabled = false;
			}
			else
			{
				IsEnabled = _deviceSettingsUpdatable();
			}
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
		}

        private void _connectionStatusChangedHandler(object? sender, ControlSuiteDomain.ValueObjects.ConnectionStatusType newState)
        {
            // Connected enables the button only when no recording or firmware update blocks it.
            switch (newState)
            {
                case ControlSuiteDomain.ValueObjects.ConnectionStatusType.Connected:
                    IsEnabled = _deviceSettingsUpdatable();
                    break;
                case ControlSuiteDomain.ValueObjects.ConnectionStatusType.Disconnected:
                    IsEnabled = false;
                    break;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
        }

        public string ButtonText { get; set; } = "Update Firmware";
		public ICommand ClickAction { get; set; }
		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				_isEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
		}
		public event PropertyChangedEventHandler? PropertyChanged;

		public UpdateFirmwareButtonViewModel(IRecordingDetails recordingDetails, IUpdateFirmwareActionFactory actionFactory, IDevice device)
        {
			_recordingDetails = recordingDetails;
			_recordingDetails.RecordingStateChanged += _recordingStateChangedHandler;
			ClickAction = actionFactory.CreateUpdateFirmwareAction().UpdateFirmwareCommand;
            _device = device;
            _device.FirmwareUpdateProgressChanged += _firmwareUpdateProgressChangedHandler;
            _device.ConnectionStatusChanged += _connectionStatusChangedHandler;
            IsEnabled = _deviceSettingsUpdatable();
        }

        /// <summary>
        /// RecordingPaused, NotInRecording and other states allow an update, as long as the device
        /// is connected and no update is already running.
        /// </summary>
        private bool _deviceSettingsUpdatable()
        {
			return
				!_isUpdateInProgress &&
				_device.ConnectionState == ControlSuiteDomain.ValueObjects.ConnectionStatusType.Connected &&
				_recordingDetails.CurrentRecordingState != ControlSuiteDomain.Enums.RecordingState.Saving &&
				_recordingDetails.CurrentRecordingState != ControlSuiteDomain.Enums.RecordingState.StartingRecording &&
				_recordingDetails.CurrentRecordingState != ControlSuiteDomain.Enums.RecordingState.RecordingInProgress;
		}

		private void _recordingStateChangedHandler(object? sender, EventArgs e)
		{
			IsEnabled = this._deviceSettingsUpdatable();
		}
	}
}
