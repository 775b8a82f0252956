using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels.BlockadeMagnitudePlot
{
    /// <summary>
    /// Histogram of blockade magnitudes with fixed bin count and axis ranges.
    /// </summary>
    public interface IBlockadeMagnitudePlotViewModel : IPlotViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Tells the view to clear the histogram.
        /// </summary>
        event EventHandler? ResetRequested;
        /// <summary>
        /// Carries one magnitude value to add into a bin.
        /// </summary>
        event EventHandler<double>? BlockadeMagnitudePointAdded;

        event EventHandler? RenderRequested;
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
        /// <summary>
        /// The minimum and maximum count and magnitude properties below give the plot's axis
        /// ranges.
        /// </summary>
        int MinimumBlockadeCount { get; }
        int MaximumBlockadeCount { get; }
        double MinimumBlockadeMagnitude { get; }
        double MaximumBlockadeMagnitude { get; }

        int BinCount { get; }

        /// <summary>
        /// Factor the view uses to scale the plot limits.
        /// </summary>
        double PlotLimitFactor { get; }
    }
}
