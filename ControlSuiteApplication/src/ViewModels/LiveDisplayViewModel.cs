/*
 * Gathers the live display: the trace plot, the zoom manager and three live readouts made by the
 * factory, plus a flag that tells whether the device is disconnected. A connection change resets
 * the plot, recomputes IsDisconnected and raises PropertyChanged for it. A device settings change
 * only resets the plot.
 */
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Services;
using ControlSuiteDomain.ValueObjects;
using RpsCommonDomain.TraceAnalysis.DataStructures;
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels
{
    public class LiveDisplayViewModel : ILiveDisplayViewModel, INotifyPropertyChanged
    {
        private IDevice _device;
        private ILiveDevicePropertyViewModelFactory _liveDevicePropertyViewModelFactory;

        public bool IsDisconnected { get; private set; } = false;

        public ITracePlotViewModel TracePlotViewModel { get; set; }

        public ILiveDevicePropertyViewModel LivePressureViewModel { get; set; }
        public ILiveDevicePropertyViewModel LiveVoltageViewModel { get; set; }
        public ILiveDevicePropertyViewModel LiveRMSViewModel { get; set; }

        public ITraceAxisZoomManager ZoomManager { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructor for the live display view model.
        /// </summary>
        /// <param name="device">The device which is connected</param>
        /// <param name="tracePlotViewModel"> the trace plot </param>
        public LiveDisplayViewModel(
            IDevice device,
            ITracePlotViewModel tracePlotViewModel,
            ILiveDevicePropertyViewModelFactory liveDevicePropertyViewModelFactory,
            ITraceAxisZoomManager zoomManager)

        {
            _device = device;
            // Both device events reach handlers that call TracePlotViewModel.Reset; the
            // TracePlotViewModel implementation skips that reset while a recording is in progress.
            _device.ConnectionStatusChanged += _deviceConnectionStatusChanged;
            _device.DeviceSettingsChanged += _onDeviceSettingsChanged;

            ZoomManager = zoomManager;

            TracePlotViewModel = tracePlotViewModel;
            _liveDevicePropertyViewModelFactory = liveDevicePropertyViewModelFactory;

            // Each readout is created once here and is held for the lifetime of this view model.
            LivePressureViewModel = _liveDevicePropertyViewModelFactory.CreateLivePressureViewModel();
            LiveVoltageViewModel = _liveDevicePropertyViewModelFactory.CreateLiveVoltageViewModel();
            LiveRMSViewModel = _liveDevicePropertyViewModelFactory.CreateLiveRMSViewModel();

            // Any state other than Connected counts as disconnected, and no PropertyChanged is
            // raised for this first value.
            IsDisconnected = (_device.ConnectionState != ConnectionStatusType.Connected);
        }

        /// <summary>
        /// The flag is read from _device.ConnectionState rather than from the event argument, and
        /// the plot is reset on every status change, including a reconnect.
        /// </summary>
        private void _deviceConnectionStatusChanged(object sender, ConnectionStatusType e)
        {
            // Reset the trace plot view model
            TracePlotViewModel.Reset();

            // Update the disconnectedf flag
            IsDisconnected = (_device.ConnectionState != ConnectionStatusType.Connected);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDisconnected)));
        }

        private void _onDeviceSettingsChanged(object sender, DeviceSettings newSettings)
        {
            TracePlotViewModel.Reset();
        }
    }
}
