namespace ControlSuiteApplication.ViewModels.PauseResumeButtonStates
{
    /// <summary>
    /// Creates the four pause/resume button states. Each one is bound to the given button view
    /// model.
    /// </summary>
    public interface IStateFactory
    {
        PauseResumeButtonState CreateActivePause(PauseResumeButtonViewModel Context);
        PauseResumeButtonState CreateActiveResume(PauseResumeButtonViewModel Context);
        PauseResumeButtonState CreateDisabledPause(PauseResumeButtonViewModel Context);
        PauseResumeButtonState CreateDisabledResume(PauseResumeButtonViewModel Context);
    }
}
