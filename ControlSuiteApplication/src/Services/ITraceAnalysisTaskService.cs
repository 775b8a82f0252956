/*
 * Trace analysis lifecycle: start at a frequency in hertz, pause, resume, stop, update the
 * frequency.
 */
namespace ControlSuiteApplication.Services
{
    public interface ITraceAnalysisTaskService
    {
        Task UpdateTraceAnalysisSampleFrequencyAsync(uint sampleFrequency_Hz);
        Task PauseAsync();
        void Resume();
        void Start(uint sampleFrequency_Hz);
        Task StopAsync();
    }

}
