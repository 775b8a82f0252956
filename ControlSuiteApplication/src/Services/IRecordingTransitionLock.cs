namespace ControlSuiteApplication.Services
{
    /// <summary>
    /// Lock one thread out of metadata access while recording is starting or stopping to prevent
    /// data races
    /// </summary>
    public interface IRecordingTransitionLock
    {
        /// <summary>
        /// Waits asynchronously until the transition lock is free. Every wait must be matched by a
        /// Release.
        /// </summary>
        Task WaitAsync();

        /// <summary>
        /// Must be called exactly once after each WaitAsync that completed.
        /// </summary>
        void Release();
    }

}
