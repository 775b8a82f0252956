namespace ControlSuiteDomain.Enums;

/// <summary>
/// The visible workflow states the app can occupy during the recording process.
/// </summary>
public enum RecordingState
{
    /// <summary>
    /// Validating recording settings before it can be transitioned to Start Recording.
    /// </summary>
    ValidatingRecordingSettings,

    /// <summary>
    /// Attempting to start recording from Start Recording Button.
    /// Transition to RecordingInProgress when successful or undo process to NotInRecording when failed.
    /// </summary>
    StartingRecording,

    /// <summary>
    /// A recording is in progress.
    /// </summary>
    RecordingInProgress,

    /// <summary>
    /// No recording is in progress.
    /// </summary>
    NotInRecording,
    /// <summary>
    /// The current recording is paused.
    /// </summary>
    RecordingPaused,
    /// <summary>
    /// The recording is being saved.
    /// </summary>
    Saving,
    /// <summary>
    /// The recording is being cancelled.
    /// </summary>
    Cancelling,
    /// <summary>
    /// Device suddenly disconnects while recording.
    /// </summary>
    RecordingDisconnect,
    /// <summary>
    /// Device suddenly disconnects while idle.
    /// </summary>
    IdleDisconnect,
    /// <summary>
    /// Device suddenly opens lid while recording.
    /// </summary>
    RecordingLidOpen
}
