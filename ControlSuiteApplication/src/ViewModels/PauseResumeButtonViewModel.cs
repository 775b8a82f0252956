/*
 * Drives the pause/resume image button through swappable state objects: ChangeState disposes the
 * old state, stores the new one and copies its command and pause flag. The enabled flag is the
 * state's own IsEnabled, but only once the device service reports both pressure and voltage
 * reached; either device event re-runs that check. Every property notice is routed to the Avalonia
 * UI thread.
 */
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteApplication.ViewModels.PauseResumeButtonStates;
using System.ComponentModel;
using System.Windows.Input;
using Avalonia.Threading;
using ControlSuiteApplication.Services;

namespace ControlSuiteApplication.ViewModels
{
    public class PauseResumeButtonViewModel : IBrirorexImageButtonViewModel
    {
        private ICommand _clickAction;
        private bool _isPauseAction;
        private bool _isEnabled;
        private IRecordingDetails _recordingDetails;
        private PauseResumeButtonState _buttonState;
        private IDeviceStatusService _deviceStatusService;

        public PauseResumeButtonViewModel(IRecordingDetails recordingDetails, IStateFactory stateFactory, IDeviceStatusService deviceStatusService)
        {
            _recordingDetails = recordingDetails;
            _deviceStatusService = deviceStatusService;

            _deviceStatusService.DevicePressureReached += _devicePressureReached;
            _deviceStatusService.DeviceVoltageReached += _deviceVoltageReached;

            // The state object receives this view model, and the button starts in whatever state
            // the factory builds for a disabled pause.
            ChangeState(stateFactory.CreateDisabledPause(this));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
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
        public bool IsPauseAction
        {
            get
            {
                return _isPauseAction;
            }
            set
            {
                _isPauseAction = value;
                _threadSafePropertyChanged(nameof(IsPauseAction));
            }
        }
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                _threadSafePropertyChanged(nameof(IsEnabled));
            }
        }

        public void ChangeState(PauseResumeButtonState newState)
        {
            // The null-conditional covers the first call from the constructor, when no state
            // exists yet; the outgoing state is disposed before it is replaced.
            _buttonState?.Dispose();
            _buttonState = newState;

            // _setIsEnabled reads _buttonState, so it must run after the new state is stored.
            _setIsEnabled();
            ClickAction = _buttonState.ClickAction;
            IsPauseAction = _buttonState.IsPauseAction;
            
            
        }

        

        private void _setIsEnabled()
        {
            // Both flags must be true for the state's value to apply; e.g. pressure reached but
            // voltage not gives false whatever the state says.
            if (_deviceStatusService.PressureReached && _deviceStatusService.VoltageReached)
                IsEnabled = _buttonState.IsEnabled;
            else
                IsEnabled = false;
        }

        /// <summary>
        /// The bool argument is ignored; both handlers re-read the two flags from the service, so
        /// either event gives the same result.
        /// </summary>
        private void _devicePressureReached(object? sender, bool pressureReached)
        {
            _setIsEnabled();
        }
        private void _deviceVoltageReached(object? sender, bool voltageReached)
        {
            _setIsEnabled();
        }

        /// <summary>
        /// Invokes PropertyChanged directly on the UI thread, otherwise queues it with Post, so the
        /// caller does not wait and the notice arrives later.
        /// </summary>
        private void _threadSafePropertyChanged(string propertyName)
        {
            if (Dispatcher.UIThread.CheckAccess())
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            else
                Dispatcher.UIThread.Post(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }
    }
    
}
