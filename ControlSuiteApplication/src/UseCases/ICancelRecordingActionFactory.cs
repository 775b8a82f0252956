/*
 * Factory contract whose single method returns a cancel-recording action.
 */
namespace ControlSuiteApplication.UseCases
{
    public interface ICancelRecordingActionFactory
    {
        ICancelRecordingAction CreateCancelRecordingAction();
    }
}
