/*
 * Event arguments that carry only the Axis given to the constructor.
 */
using System;

namespace ControlSuiteApplication.ViewModels
{
    public class ZoomChangeEventArgs : EventArgs
    {
        public Axis Axis { get; }

        public ZoomChangeEventArgs(Axis axis)
        {
            Axis = axis;
        }
    }
}
