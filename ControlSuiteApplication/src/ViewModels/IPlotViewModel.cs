using ControlSuiteDomain.Entities;
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels
{
    /// <summary>
    /// Base interface for all plots that allows for their rendering and buffering to be
    /// syncronised so they all render together
    /// </summary>
    public interface IPlotViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The plot synchronisation service drives these three methods, so every plot pauses,
        /// starts and resets together.
        /// </summary>
        void Pause();
        void Start();
        void Reset();
    }

    /// <summary>
    /// Live trace plot, backed by a circular time-series buffer, with zoom and baseline tracking.
    /// </summary>
    public interface ITracePlotViewModel : IPlotViewModel, INotifyPropertyChanged
    {
        event EventHandler? PlotBufferResized;
        /// <summary>
        /// Carries the value used to rescale the Y axis.
        /// </summary>
        event EventHandler<double>? YAxisRescaleRequired;
        event EventHandler? XAxisRescaleRequired;

        CircularTimeSeriesBuffer PlotBuffer { get; }
        ITraceAxisZoomManager ZoomManager { get; }
        ITraceTrackingManager TraceTrackingManager { get; }
        /// <summary>
        /// Current baseline value as given by the trace tracking manager.
        /// </summary>
        double CurrentBaselineEstimate { get; }
    }
}
