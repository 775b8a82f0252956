/*
 * Factory contract returning the start and stop recording actions.
 */
namespace ControlSuiteApplication.UseCases
{
    public interface IStartStopButtonActionFactory
    {
        IStartRecordingAction CreateStartRecordingAction();
        IStopRecordingAction CreateStopRecordingAction();
    }
}
