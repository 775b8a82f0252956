/*
 * Declares baseline tracking: current baseline, settled flag, reset, and a rescale event carrying
 * a double.
 */
namespace ControlSuiteApplication.ViewModels
{
    public interface ITraceTrackingManager
    {
        event EventHandler<double>? RescaleRequired;
        double CurrentBaseline { get; }
        bool IsSettled { get; }
        void ResetTracking();
    }
}
