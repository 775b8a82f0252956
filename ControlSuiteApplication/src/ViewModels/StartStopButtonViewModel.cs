/*
 * Drives the start/stop button, whose text, command and enabled flag follow the recording state in
 * IRecordingDetails. A state event picks one of four roles; each role sets the text, perhaps a new
 * command, and then re-runs the enable check. _setIsEnabled recomputes IsEnabled from scratch
 * whenever a watched input changes: connection, lid, APS status, device settings, pressure,
 * voltage, blockade rate, recording state or any details view model property. Notices go through
 * the Avalonia UI thread, so handlers called off that thread still notify on it.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.ValueObjects;
using Avalonia.Threading;
using ControlSuiteApplication.UseCases;

namespace ControlSuiteApplication.ViewModels
{
    public class StartStopButtonViewModel : IBrirorexTextButtonViewModel
    {
        private IStartStopButtonActionFactory _actionFactory;
        private IRecordingDetailsViewModel _recordingDetailsViewModel;
        private IRecordingDetails _recordingDetails;
        private TraceAnalysisState _traceAnalysisState;
        private IDevice _device;
        private IDeviceStatusService _deviceStatusService;
        private ICommand _clickAction;
        private string _buttonText;
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Subscribed to every PropertyChanged of the details view model, not one property, so any
        /// field edit re-runs the enable check.
        /// </summary>
        public void _recordingDetailsValidityChangedEventHandler(object? sender, EventArgs e)
        {
            _setIsEnabled();
        }
        /// <summary>
        /// The rate argument is ignored; the check re-reads BlockadeRate from the shared
        /// TraceAnalysisState, where only HasValue matters.
        /// </summary>
        public void _blockadeRateChangedEventHandler(object? sender, int? rate)
        {
            _setIsEnabled();
        }
        private void _setIsEnabled()
        {
            // Starting needs all six conditions; e.g. connected, lid closed, APS operational and a
            // blockade rate present but voltage not reached leaves the button disabled.
            if(_recordingDetails.CurrentRecordingState == RecordingState.NotInRecording) //Start Recording
            {
                IsEnabled = 
                    _device.ConnectionState == ConnectionStatusType.Connected &&
                    !_device.LidOpen &&
                    _device.ApsStatus.IsOperational() &&
                    _traceAnalysisState.BlockadeRate.HasValue &&
                    _deviceStatusService.PressureReached &&
                    _deviceStatusService.VoltageReached;
            }
            else if(_recordingDetails.CurrentRecordingState == RecordingState.Saving ||
                    _recordingDetails.CurrentRecordingState == RecordingState.Cancelling)
            {
                // Saving and Cancelling disable the button whatever the device reports.
                IsEnabled = false;
            }
            else if (_recordingDetails.CurrentRecordingState == RecordingState.RecordingPaused)
            {
                // A paused recording can be stopped even when the device is not connected.
                IsEnabled = true;
            }
            else //Stop & Save
            {
                // Remaining states, including RecordingInProgress and StartingRecording, need only
                // a connected device.
                IsEnabled = _device.ConnectionState == ConnectionStatusType.Connected;
            }
            _threadSafePropertyChanged(nameof(IsEnabled));
        }
        
        public void _currentStateChangedEventHandler(object? sender, EventArgs e)
        {
            // StartingRecording has no case, so the button keeps its current text and command
            // until a later state arrives.
            switch (_recordingDetails.CurrentRecordingState)
            {
                case (RecordingState.NotInRecording):
                    BecomeStartRecordingButton();
                    break;
                case (RecordingState.RecordingInProgress):
                    BecomeStopRecordingButton();
                    break;
                case (RecordingState.RecordingPaused):
                    BecomeStopRecordingButton();
                    break;
                case (RecordingState.Saving):
                    BecomeSavingButton();
                    break;
                case (RecordingState.Cancelling):
                    BecomeCancellingButton();
                    break;
            }
        }

        private void _threadSafePropertyChanged(string propertyName)
        {
            if (Dispatcher.UIThread.CheckAccess())
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            else
                Dispatcher.UIThread.Post(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }



        public StartStopButtonViewModel(IStartStopButtonActionFactory actionFactory, IRecordingDetailsViewModel recordingDetailsViewModel, 
            IRecordingDetails recordingDetails, TraceAnalysisState traceAnalysisState, IDevice device, IDeviceStatusService deviceStatusService)
        {
            _actionFactory = actionFactory;

            _recordingDetailsViewModel = recordingDetailsViewModel;

            _recordingDetails = recordingDetails;
            _traceAnalysisState = traceAnalysisState;
            _device = device;
            _deviceStatusService = deviceStatusService;

            _device.ConnectionStatusChanged += _deviceConnectionStatusChanged;
            _device.LidStatusChanged += _lidStatusChangedEventHandler;
            _device.ApsStatusChanged += _apsStatusChangedEventHandler;
            _device.DeviceSettingsChanged += _deviceSettingsChanged;

            _recordingDetails.RecordingStateChanged += _currentStateChangedEventHandler;
            _recordingDetailsViewModel.PropertyChanged += _recordingDetailsValidityChangedEventHandler;
            _traceAnalysisState.BlockadeRateChanged += _blockadeRateChangedEventHandler;

            // Sets the first text and command before the pressure and voltage handlers are
            // attached; the enable check runs inside this call and again at the end.
            BecomeStartRecordingButton();

            _deviceStatusService.DevicePressureReached += _devicePressureReached;
            _deviceStatusService.DeviceVoltageReached += _deviceVoltageReached;

            _setIsEnabled();
        }

        private void _deviceConnectionStatusChanged(object? sender, ConnectionStatusType e)
        {
            _setIsEnabled();
        }

        public void _lidStatusChangedEventHandler(object? sender, bool lidOpen)
        {
            _setIsEnabled();
        }

        public void _apsStatusChangedEventHandler(object? sender, ApsStatusCodes apsStatus)
        {
            _setIsEnabled();
        }
        
        public void _deviceSettingsChanged(object? sender, DeviceSettings deviceSettings)
        {
            _setIsEnabled();
        }
        public void _devicePressureReached(object? sender, bool pressureReached)
        {
            _setIsEnabled();
        }

        public void _deviceVoltageReached(object? sender, bool voltageReached)
        {
            _setIsEnabled();
        }


        public void BecomeStartRecordingButton()
        {
            ButtonText = "Start Recording";
            // A fresh action is built from the factory on each switch to this role and only its
            // command is kept.
            ClickAction = _actionFactory.CreateStartRecordingAction().StartRecording;
            _setIsEnabled();
        }
        public void BecomeStopRecordingButton()
        {
            ButtonText = "Stop & Save";
            ClickAction = _actionFactory.CreateStopRecordingAction().StopRecordingCommand;
            _setIsEnabled();
        }
        public void BecomeSavingButton()
        {
            // ClickAction keeps the previous command; _setIsEnabled disables the button in this
            // state.
            ButtonText = "Saving...";
            _setIsEnabled();
        }
        public void BecomeCancellingButton()
        {
            ButtonText = "Cancelling...";
            _setIsEnabled();
        }
        public ICommand ClickAction 
        {
            get 
            { 
                return _clickAction; 
            }
            set
            { 
                _clickAction = value; 
                _threadSafePropertyChanged(nameof(ClickAction)); 
            }
        }
        /// <summary>
        /// No notifier of its own; _setIsEnabled sets it and raises the notice, so changes belong
        /// there.
        /// </summary>
        public bool IsEnabled { get; private set; }
        public string ButtonText
        {
            get
            {
                return _buttonText;
            }
            set
            {
                _buttonText = value;
                _threadSafePropertyChanged(nameof(ButtonText));
            }
        }

        
    }
}
