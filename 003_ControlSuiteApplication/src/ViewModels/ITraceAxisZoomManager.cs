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
        /// Raised with the zoom levels from before and after the change.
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

    /// <summary>
    /// Event container for a zoom change
    /// </summary>
    public readonly struct ZoomChangeEventArgs
    {
        public double OldXZoom { get; }
        public double OldYZoom { get; }
        public double NewXZoom { get; }
        public double NewYZoom { get; }

        /// <summary>
        /// Immutable, so handlers cannot change the values that other handlers receive.
        /// </summary>
        public ZoomChangeEventArgs(double oldXZoom, double oldYZoom, double newXZoom, double newYZoom)
        {
            OldXZoom = oldXZoom;
            OldYZoom = oldYZoom;
            NewXZoom = newXZoom;
            NewYZoom = newYZoom;
        }
    }
}
