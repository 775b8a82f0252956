namespace ControlSuiteApplication.ViewModels
{
    /// <summary>
    /// Zoom levels for the trace axes.
    /// </summary>
    public interface ITraceAxisZoomManager
    {
        double XZoom { get; }
        double YZoom { get; }
        /// <summary>
        /// Raised with the axis whose zoom level changed.
        /// </summary>
        event EventHandler<ZoomChangeEventArgs>? ZoomChanged;
        void ResetZoom();
        /// <summary>
        /// Each zoom method returns whether the zoom level actually changed.
        /// </summary>
        bool ZoomInXAxis();
        bool ZoomOutXAxis();
        bool ZoomInYAxis();
        bool ZoomOutYAxis();
    }
}
