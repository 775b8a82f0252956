using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels.BlockadeFWMPlot
{
    /// <summary>
    /// Histogram of blockade FWHM values with an adjustable threshold.
    /// </summary>
    public interface IBlockadeFwhmHistogramViewModel : IPlotViewModel, INotifyPropertyChanged
    {
        event EventHandler? ResetRequested;
        /// <summary>
        /// Carries one FWHM value to add into a bin.
        /// </summary>
        event EventHandler<double>? FwhmPointAdded;
        event EventHandler? RenderRequested;
        /// <summary>
        /// Carries the new threshold value.
        /// </summary>
        event EventHandler<double>? FwhmThresholdChanged;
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
        /// The number of horizontal bins into which incoming blockade FWHM points will
        /// be distributed
        /// </summary>
        int BinCount { get; }

        /// <summary>
        /// Threshold value marked on the histogram.
        /// </summary>
        double FwhmThreshold { get; }
    }


}
