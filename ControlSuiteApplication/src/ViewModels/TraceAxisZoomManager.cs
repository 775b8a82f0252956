/*
 * Keeps the zoom levels of the trace plot's X and Y axes in two AxisZoomState objects and exposes
 * their current levels. ZoomChanged is raised with the affected axis on each reset and on each
 * zoom step that AxisZoomState reports as applied. The zoom methods return that result, so a
 * caller can tell a refused step. TracePlotViewModel resizes its plot buffer on X changes and
 * requests a Y rescale around the baseline on Y changes.
 */
using System;

namespace ControlSuiteApplication.ViewModels
{
    public class TraceAxisZoomManager : ITraceAxisZoomManager
    {
        private AxisZoomState _xZoom;
        private AxisZoomState _yZoom;

        public double XZoom => _xZoom.Level;
        public double YZoom => _yZoom.Level;

        public event EventHandler<ZoomChangeEventArgs>? ZoomChanged;

        /// <summary>
        /// ResetZoom raises ZoomChanged here, before any handler can have subscribed.
        /// </summary>
        public TraceAxisZoomManager()
        {
            // initialise the two different zoom states
            ResetZoom();
        }

        public void ResetZoom()
        {
            // X starts at 10 within 0.1 to 60, and Y starts at 2 within 0.01 to 100, both with a
            // factor of 2; TracePlotViewModel passes XZoom with the sample rate to the plot
            // buffer's Resize.
            _xZoom = new AxisZoomState(
                initialLevel: 10,
                minLevel: 0.1,
                maxLevel: 60,
                zoomFactor: 2
            );

            // The X event is raised before _yZoom is replaced, so a handler that reads YZoom at
            // this point sees the old Y state.
            OnZoomChanged(Axis.X);

            _yZoom = new AxisZoomState(
                initialLevel: 2,
                minLevel: 0.01,
                maxLevel: 100,
                zoomFactor: 2
            );

            OnZoomChanged(Axis.Y);
        }

        public bool ZoomInXAxis()
        {
            // When ZoomIn returns false the method returns false and raises no event; the other
            // three zoom methods follow the same pattern.
            if (_xZoom.ZoomIn())
            {
                OnZoomChanged(Axis.X);
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool ZoomOutXAxis()
        {
            if (_xZoom.ZoomOut())
            {
                OnZoomChanged(Axis.X);
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool ZoomInYAxis()
        {
            if (_yZoom.ZoomIn())
            {
                OnZoomChanged(Axis.Y);
                return true;
            }
            else
            {
                return false;
            }
        }
        public bool ZoomOutYAxis()
        {
            if (_yZoom.ZoomOut())
            {
                OnZoomChanged(Axis.Y);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The arguments carry only the axis, so listeners read XZoom or YZoom to get the new
        /// level.
        /// </summary>
        private void OnZoomChanged(Axis axis)
        {
            ZoomChanged?.Invoke(this, new ZoomChangeEventArgs(axis));
        }

    }
}
