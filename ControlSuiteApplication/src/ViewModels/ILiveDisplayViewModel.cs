/*
 * Live display panel: a settable trace plot, live pressure, voltage and RMS readouts, a
 * disconnected flag and change notification.
 */
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels
{
    public interface ILiveDisplayViewModel : INotifyPropertyChanged
    {
        bool IsDisconnected { get; }
        ITracePlotViewModel TracePlotViewModel { get; set; }
        ILiveDevicePropertyViewModel LivePressureViewModel { get; set; }
        ILiveDevicePropertyViewModel LiveVoltageViewModel { get; set; }
        ILiveDevicePropertyViewModel LiveRMSViewModel { get; set; }

    }

}
