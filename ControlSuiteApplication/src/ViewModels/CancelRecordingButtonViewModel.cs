/*
 * Drives a cancel button's command and enabled flag from the shared recording details. The
 * constructor takes the command once from the factory, then subscribes to the details'
 * state-change event. Each event rereads CurrentRecordingState and sets IsEnabled, whose setter
 * notifies bindings. No state is read at construction, so the button follows the recording only
 * from the first event on.
 */
using ControlSuiteApplication.UseCases;
using ControlSuiteDomain.Entities.Recordings;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace ControlSuiteApplication.ViewModels
{
    /// <summary>
    /// Cancel is enabled only while the state is RecordingInProgress or RecordingPaused. It starts out disabled.
    /// </summary>
    public class CancelRecordingButtonViewModel : IBrirorexImageButtonViewModel
    {
        private ICancelRecordingActionFactory _actionFactory;
        private IRecordingDetails _recordingDetails;
        private bool _isEnabled;
        private ICommand _clickAction;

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
                // PropertyChanged is raised on whatever thread runs the setter, with no
                // dispatching to the UI thread.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ClickAction)));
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
                // The notice is raised on every set, even when the value is unchanged, so Saving
                // followed by Cancelling raises it twice with false.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
        }        
        
        public CancelRecordingButtonViewModel(ICancelRecordingActionFactory actionFactory, IRecordingDetails recordingDetails)
        {
            _actionFactory = actionFactory;
            // The factory is asked for an action only here, so the bound command stays the same
            // for the life of this view model.
            ClickAction = _actionFactory.CreateCancelRecordingAction().CancelRecordingCommand;
            // Starts disabled until the first state change arrives.
            IsEnabled = false;

            _recordingDetails = recordingDetails;
            _recordingDetails.RecordingStateChanged += _currentStateChangedEventHandler;
        }

        /// <summary>
        /// States not listed leave IsEnabled as it was. This handler does not announce a change
        /// itself; the IsEnabled setter does that.
        /// </summary>
        private void _currentStateChangedEventHandler(object? sender, EventArgs e)
        {
            // The handler reads the shared state rather than the event arguments. For example,
            // StartingRecording matches no case, so a button disabled in NotInRecording stays
            // disabled.
            switch (_recordingDetails.CurrentRecordingState)
            {
                case ControlSuiteDomain.Enums.RecordingState.RecordingInProgress:
                    IsEnabled = true;
                    break;
                case ControlSuiteDomain.Enums.RecordingState.RecordingPaused:
                    IsEnabled = true;
                    break;
                case ControlSuiteDomain.Enums.RecordingState.Saving:
                    IsEnabled = false;
                    break; 
                case ControlSuiteDomain.Enums.RecordingState.Cancelling:
                    IsEnabled = false;
                    break;
                case ControlSuiteDomain.Enums.RecordingState.NotInRecording:
                    IsEnabled = false;
                    break;
            }
        }
    }
}
