/*
 * Builds the live blockade count and rate view models once from the factory, then keeps
 * IsDisconnected in step with the device by re-reading its connection state on each connection
 * event and raising PropertyChanged for that flag.
 */
using System.ComponentModel;
using ControlSuiteDomain.Entities.Device;
using ReactiveUI;

namespace ControlSuiteApplication.ViewModels.Blockades
{
    /// <summary>
    /// Shows live blockade count and rate, plus a disconnected flag for the view.
    /// </summary>
    public class BlockadeDetailsViewModel: IBlockadeDetailsViewModel, INotifyPropertyChanged
    {
        public bool IsDisconnected { get; private set; }
        
        private IDevice _device;
        public event PropertyChangedEventHandler PropertyChanged;
        private ILiveDevicePropertyViewModelFactory _liveDevicePropertyViewModelFactory;
        /// <summary>
        /// These have public setters but this class raises no PropertyChanged for them, so a view
        /// bound earlier does not see a replacement.
        /// </summary>
        public ILiveDevicePropertyViewModel LiveBlockadeCountViewModel { get; set; }
        public ILiveDevicePropertyViewModel LiveBlockadeRateViewModel { get; set; }

        public BlockadeDetailsViewModel(IDevice device, IDeviceControlViewModelFactory deviceControlViewModelFactory, IButtonViewModelFactory buttonViewModelFactory, ILiveDevicePropertyViewModelFactory liveDevicePropertyViewModelFactory)
        {
            _device = device;
            _device.ConnectionStatusChanged += _deviceConnectionStatusChanged;
            _liveDevicePropertyViewModelFactory = liveDevicePropertyViewModelFactory;
            LiveBlockadeCountViewModel = _liveDevicePropertyViewModelFactory.CreateLiveBlockadeCountViewModel();
            LiveBlockadeRateViewModel = _liveDevicePropertyViewModelFactory.CreateLiveBlockadeRateViewModel();
            // Any connection state other than Connected counts as disconnected. No notice is
            // raised here because no view is bound during construction.
            IsDisconnected = _device.ConnectionState != ControlSuiteDomain.ValueObjects.ConnectionStatusType.Connected;
        }
        
                
        private void _deviceConnectionStatusChanged(object sender, ControlSuiteDomain.ValueObjects.ConnectionStatusType e)
        {
            // Reads the device state rather than the event argument, so the flag follows the
            // device's current state.
            IsDisconnected = _device.ConnectionState != ControlSuiteDomain.ValueObjects.ConnectionStatusType.Connected;
            // Raised on every connection event, even when the flag keeps its old value.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDisconnected)));
        }
    }
}
