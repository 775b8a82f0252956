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
		private readonly IRecordingDetails _recordingDetails;
		private readonly IDevice _device;

		/// <summary>
		/// True means an update is in progress. When it ends, the button is enabled again even if
		/// the device is not connected.
		/// </summary>
		private void _firmwareUpdateProgressChangedHandler(object? sender, bool currentStatus)
		{
			if (currentStatus == true)
			{
				IsEnabled = false;
			}
			else
			{
				IsEnabled = true;
			}
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
		}

        private void _connectionStatusChangedHandler(object? sender, ControlSuiteDomain.ValueObjects.ConnectionStatusType newState)
        {
            // A connection change checks only the connection. So Connected enables the button even
            // if a recording is running.
            switch (newState)
            {
                case ControlSuiteDomain.ValueObjects.ConnectionStatusType.Connected:
                    IsEnabled = true;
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
            IsEnabled = _device.ConnectionState == ControlSuiteDomain.ValueObjects.ConnectionStatusType.Connected;
        }

        /// <summary>
        /// RecordingPaused, NotInRecording and other states allow an update, as long as the device
        /// is connected.
        /// </summary>
        private bool _deviceSettingsUpdatable()
        {
			return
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
