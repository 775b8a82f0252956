namespace ControlSuiteApplication.ViewModels.PauseResumeButtonStates
{
    /// <summary>
    /// State configuration for <see cref="PauseResumeButtonViewModel"/>
    /// </summary>
    public abstract class PauseResumeButtonState
    {
        /// <summary>
        /// The button view model this state acts on.
        /// </summary>
        public PauseResumeButtonViewModel Context { get; protected set; }

        /// <summary>
        /// Public entry point that calls the state-specific click behaviour.
        /// </summary>
        public async Task Action()
        {
            await ClickAction();
        }


        /// <summary>
        /// Each concrete state supplies its click behaviour here.
        /// </summary>
        protected abstract Task ClickAction();

    }
}
