/*
 * Factory contract for the four pause/resume button states, active or disabled pause and resume,
 * each built around the PauseResumeButtonViewModel passed as context.
 */
namespace ControlSuiteApplication.ViewModels.PauseResumeButtonStates
{
    public interface IStateFactory
    {
        PauseResumeButtonState CreateActivePause(PauseResumeButtonViewModel context);
        PauseResumeButtonState CreateActiveResume(PauseResumeButtonViewModel context);
        PauseResumeButtonState CreateDisabledPause(PauseResumeButtonViewModel context);
        PauseResumeButtonState CreateDisabledResume(PauseResumeButtonViewModel context);
    }
}
