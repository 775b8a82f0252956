using ControlSuiteApplication.UseCases;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using System;
using System.Windows.Input;

namespace ControlSuiteApplication.ViewModels.PauseResumeButtonStates
{
    /// <summary>
    /// Represents a state of the Pause button on the <see cref="PauseResumeButtonViewModel"/> .
    /// In this state, the button is a pause action, <see cref="IPauseRecordingAction.PauseRecordingCommand"/> is the ClickAction,
    /// and IsEnabled is true.
    /// </summary>
    public class ActivePause : PauseResumeButtonState
    {
        public ActivePause(PauseResumeButtonViewModel context, IRecordingDetails recordingDetails, IPauseRecordingAction pauseRecordingAction, IStateFactory stateFactory) : base(context, recordingDetails, stateFactory)
        {
            IsPauseAction = true;
            IsEnabled = true;
            ClickAction = pauseRecordingAction.PauseRecordingCommand;
        }

        /// <summary>
        /// RecordingPaused moves to an active resume button. Saving and NotInRecording disable the
        /// pause button. Cancelling and the automatic pauses (lid open, disconnect) leave a disabled
        /// resume button. Any other state, such as RecordingInProgress, keeps this state.
        /// </summary>
        public override void RecordingStateChangeHandler(object sender, EventArgs e)
        {
            RecordingState recordingState = _recordingDetails.CurrentRecordingState;
            switch (recordingState)
            {
                case RecordingState.Saving:
                    Context.ChangeState(_stateFactory.CreateDisabledPause(Context));
                    return;
                case RecordingState.NotInRecording:
                    Context.ChangeState(_stateFactory.CreateDisabledPause(Context));
                    return;
                case RecordingState.Cancelling:
                case RecordingState.RecordingLidOpen:
                case RecordingState.RecordingDisconnect:
                    Context.ChangeState(_stateFactory.CreateDisabledResume(Context));
                    return;
                case RecordingState.RecordingPaused:
                    Context.ChangeState(_stateFactory.CreateActiveResume(Context));
                    break;
                default:
                    return;
            }
        }
    }

    /// <summary>
    /// Represents a state of the Resume button on the <see cref="PauseResumeButtonViewModel"/> .
    /// In this state, the button is a resume action, <see cref="IResumeRecordingAction.ResumeRecordingCommand"/> is the ClickAction,
    /// and IsEnabled is true.
    /// </summary>
    public class ActiveResume : PauseResumeButtonState
    {
        public ActiveResume(PauseResumeButtonViewModel context, IRecordingDetails recordingDetails, IResumeRecordingAction resumeRecordingAction, IStateFactory stateFactory) : base(context, recordingDetails, stateFactory)
        {
            IsPauseAction = false;
            IsEnabled = true;
            ClickAction = resumeRecordingAction.ResumeRecordingCommand;
        }

        /// <summary>
        /// RecordingInProgress (resumed) re-arms the pause button, NotInRecording and Saving disable
        /// it, and Cancelling or the automatic pauses (lid open, disconnect) disable resume; anything
        /// else is ignored.
        /// </summary>
        public override void RecordingStateChangeHandler(object sender, EventArgs e)
        {
            RecordingState recordingState = _recordingDetails.CurrentRecordingState;
            switch (recordingState)
            {
                case RecordingState.RecordingInProgress:
                    Context.ChangeState(_stateFactory.CreateActivePause(Context));
                    return;
                case RecordingState.Cancelling:
                case RecordingState.RecordingLidOpen:
                case RecordingState.RecordingDisconnect:
                    Context.ChangeState(_stateFactory.CreateDisabledResume(Context));
                    return;
                case RecordingState.Saving:
                    Context.ChangeState(_stateFactory.CreateDisabledPause(Context));
                    return;
                default:
                    return;
                case RecordingState.NotInRecording:
                    Context.ChangeState(_stateFactory.CreateDisabledPause(Context));
                    break;
            }
        }
    }

    /// <summary>
    /// Represents a state of the Pause button on the <see cref="PauseResumeButtonViewModel"/> .
    /// In this state, the button is a pause action, the ClickAction is null,
    /// and IsEnabled is false.
    /// </summary>
    public class DisabledPause : PauseResumeButtonState
    {


        public DisabledPause(PauseResumeButtonViewModel context, IRecordingDetails recordingDetails, IStateFactory stateFactory) : base(context, recordingDetails, stateFactory)
        {
            IsPauseAction = true;
            IsEnabled = false;
            ClickAction = null;
        }

        public override void RecordingStateChangeHandler(object sender, EventArgs e)
        {
            // Only the start of a new recording leaves this state; every other recording state
            // keeps the button disabled.
            if (_recordingDetails.CurrentRecordingState == RecordingState.StartingRecording) Context.ChangeState(_stateFactory.CreateActivePause(Context));
        }

    }

    /// <summary>
    /// Represents a state of the Resume button on the <see cref="PauseResumeButtonViewModel"/> .
    /// In this state, the button is a resume action, the ClickAction is null,
    /// and IsEnabled is false.
    /// </summary>
    public class DisabledResume : PauseResumeButtonState
    {

        public DisabledResume(PauseResumeButtonViewModel context, IRecordingDetails recordingDetails, IStateFactory stateFactory) : base(context, recordingDetails, stateFactory)
        {
            IsPauseAction = false;
            IsEnabled = false;
            ClickAction = null;
        }

        /// <summary>
        /// RecordingPaused re-enables the button as resume, and StartingRecording or a recording
        /// resumed on reconnect (RecordingInProgress) as pause; NotInRecording and Saving switch it
        /// to a disabled pause button.
        /// </summary>
        public override void RecordingStateChangeHandler(object sender, EventArgs e)
        {
            RecordingState recordingState = _recordingDetails.CurrentRecordingState;
            switch (recordingState)
            {
                case RecordingState.NotInRecording:
                    Context.ChangeState(_stateFactory.CreateDisabledPause(Context));
                    return;
                case RecordingState.Saving:
                    Context.ChangeState(_stateFactory.CreateDisabledPause(Context));
                    return;
                case RecordingState.RecordingPaused:
                    Context.ChangeState(_stateFactory.CreateActiveResume(Context));
                    return;
                case RecordingState.StartingRecording:
                case RecordingState.RecordingInProgress:
                    Context.ChangeState(_stateFactory.CreateActivePause(Context));
                    return;
                default:
                    return;
            }
        }
    }

    /// <summary>
    /// Represents a state of a Resume or Pause button. A state object receives a reference to its context - the <see cref="PauseResumeButtonViewModel"/> object.
    /// In order to change states, the state object can call the <see cref="PauseResumeButtonViewModel.ChangeState(PauseResumeButtonState)"/> on the context object.
    /// </summary>
    public abstract class PauseResumeButtonState
    {
        protected IRecordingDetails _recordingDetails;
        protected IStateFactory _stateFactory;

        public bool IsEnabled { get; protected set; }

        public ICommand ClickAction { get; protected set; }

        protected PauseResumeButtonViewModel Context { get; }

        public bool IsPauseAction { get; protected set; }

        /// <summary>
        /// Each state subscribes to RecordingStateChanged as soon as it is built, so a state that
        /// is replaced should be released through Dispose. Otherwise it keeps reacting to events
        /// and can push its own transitions onto the context.
        /// </summary>
        protected PauseResumeButtonState(PauseResumeButtonViewModel context, IRecordingDetails recordingDetails, IStateFactory stateFactory)
        {
            Context = context;
            _recordingDetails = recordingDetails;
            _recordingDetails.RecordingStateChanged += RecordingStateChangeHandler;
            _stateFactory = stateFactory;
        }

        public abstract void RecordingStateChangeHandler(object sender, EventArgs e);

        /// <summary>
        /// Removes the only subscription this state holds; after this call the state no longer
        /// drives the context.
        /// </summary>
        public void Dispose()
        {
            _recordingDetails.RecordingStateChanged -= RecordingStateChangeHandler;
        }
    }

    /// <summary>
    /// Each call builds a new state object, and that object subscribes to recording events straight
    /// away. All states share one recording details instance and the same pause and resume actions.
    /// </summary>
    public class StateFactory : IStateFactory
    {
        private IRecordingDetails _recordingDetails;
        private IPauseRecordingAction _pauseRecordingAction;
        private IResumeRecordingAction _resumeRecordingAction;

        public StateFactory(IRecordingDetails recordingDetails, IPauseRecordingAction pauseRecordingAction, IResumeRecordingAction resumeRecordingAction)
        {
            _recordingDetails = recordingDetails;
            _pauseRecordingAction = pauseRecordingAction;
            this._resumeRecordingAction = resumeRecordingAction;
        }

        public PauseResumeButtonState CreateActivePause(PauseResumeButtonViewModel context) => new ActivePause(context, _recordingDetails, _pauseRecordingAction, this);
        public PauseResumeButtonState CreateActiveResume(PauseResumeButtonViewModel context) => new ActiveResume(context, _recordingDetails, _resumeRecordingAction, this);
        public PauseResumeButtonState CreateDisabledPause(PauseResumeButtonViewModel context) => new DisabledPause(context, _recordingDetails, this);
        public PauseResumeButtonState CreateDisabledResume(PauseResumeButtonViewModel context) => new DisabledResume(context, _recordingDetails, this);
    }

}
