/*
 * Factory contract returning the pause action and the resume action for a recording.
 */
namespace ControlSuiteApplication.UseCases
{
    public interface IPauseResumeButtonActionFactory
    {
        IPauseRecordingAction CreatePauseRecordingAction();
        IResumeRecordingAction CreateResumeRecordingAction();
    }
}
