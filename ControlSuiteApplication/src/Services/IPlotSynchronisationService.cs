/*
 * Plot view model grouping contract: a reset, a plain registration, and two registrations naming
 * when a plot pauses.
 */
using ControlSuiteApplication.ViewModels;

namespace ControlSuiteApplication.Services
{
    public interface IPlotSynchronisationService
    {
        void Reset();
        void RegisterAsPauseOnRecordingPause(IPlotViewModel plotViewModel);
        void RegisterAsPauseOnInvalidBlockadeRate(IPlotViewModel plotViewModel);
        void Register(IPlotViewModel plotViewModel);
    }
}
