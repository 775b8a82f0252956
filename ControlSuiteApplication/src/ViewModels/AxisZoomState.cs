/*
 * Holds an axis zoom level that steps by a fixed factor between fixed bounds, and each call
 * reports whether it stepped.
 */
namespace ControlSuiteApplication.ViewModels
{
    public class AxisZoomState(double initialLevel, double minLevel, double maxLevel, double zoomFactor = 2.0) : IAxisZoomState
    {
        private readonly double _zoomFactor = zoomFactor;

        public double Level { get; private set; } = initialLevel;
        public double MinLevel { get; } = minLevel;
        public double MaxLevel { get; } = maxLevel;

        /// <summary>
        /// Refuses the step rather than clamping it: from 4 with factor 2 and minimum 1, calls give
        /// 2, then 1, then false, leaving Level at 1.
        /// </summary>
        public bool ZoomIn()
        {
            var newLevel = Level / _zoomFactor;

            if (newLevel < MinLevel)
            {
                return false;
            }

            Level = newLevel;
            return true;
        }

        public bool ZoomOut()
        {
            var newLevel = Level * _zoomFactor;

            if (newLevel > MaxLevel)
            {
                return false;
            }

            Level = newLevel;
            return true;
        }
    }
}
