using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels.BlockadeCountPlot
{
    /// <summary>
    /// Blockade count plot. Points arrive as a (time, count) pair and rendering is requested for a
    /// given time.
    /// </summary>
    public interface IBlockadeCountPlotViewModel : INotifyPropertyChanged, IPlotViewModel
    {
        /// <summary>
        /// Tells the view to clear the plot.
        /// </summary>
        event EventHandler? ResetRequested;
        /// <summary>
        /// Carries one point as the elapsed time and its blockade count.
        /// </summary>
        event EventHandler<Tuple<TimeSpan, int>>? BlockadeAdded;
        /// <summary>
        /// Carries the time up to which the view should render.
        /// </summary>
        event EventHandler<TimeSpan>? RenderRequested;
        public bool IsDisconnected { get; }

        /// <summary>
        /// Title displayed at the top of the plot
        /// </summary>
        string PlotTitle { get; }

        /// <summary>
        /// Label on the horizontal axis of the plot (e.g. "Time")
        /// </summary>
        string PlotXLabel { get; }

        /// <summary>
        /// Label on the vertical axis of the plot (e.g. "Counts/s")
        /// </summary>
        string PlotYLabel { get; }
    }
}
