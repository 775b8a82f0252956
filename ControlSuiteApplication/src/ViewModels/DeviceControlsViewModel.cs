/*
 * Collects the child view models the device panel shows, building each one once in the constructor
 * through three injected factories. After construction only IsDisconnected changes: a handler on
 * the device's connection event recomputes it from the device's current state and raises
 * PropertyChanged so a bound view updates.
 */
using System.ComponentModel;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.ValueObjects;
using ReactiveUI;

namespace ControlSuiteApplication.ViewModels
{
    /// <summary>
    /// Groups the staged controls, Apply button and status indicators, and exposes IsDisconnected
    /// for the view.
    /// </summary>
    public class DeviceControlsViewModel : IDeviceControlsViewModel, INotifyPropertyChanged
    {
        public bool IsDisconnected { get; private set; }
        public IStagedTextBoxDeviceControl StagedVoltageViewModel { get; set; }

        public IStagedTextBoxDeviceControl StagedPressureViewModel { get; set; }

        /// <summary>
        /// Has no setter, so the Apply button instance is fixed for the life of this view model,
        /// and the status indicators below are fixed the same way.
        /// </summary>
        public IBrirorexTextButtonViewModel ApplyDeviceSettingsButtonViewModel { get; }

        public IDeviceStatusViewModel ConnectionStatusViewModel { get; }
        public IDeviceStatusViewModel LidStatusViewModel { get; }
        public IDeviceStatusViewModel ApsStatusViewModel { get; }

		private IDevice _device;

        public DeviceControlsViewModel(IDevice device,
            IDeviceControlViewModelFactory deviceControlViewModelFactory, IButtonViewModelFactory buttonViewModelFactory,
            IDeviceStatusViewModelFactory deviceStatusViewModelFactory)
        {
            _device = device;
            // Subscribed before the children are built, which is harmless because the handler
            // reads only the device and none of the child view models.
            _device.ConnectionStatusChanged += _deviceConnectionStatusChanged;
            StagedPressureViewModel = deviceControlViewModelFactory.CreateStagedPressureControlViewModel();
            StagedVoltageViewModel = deviceControlViewModelFactory.CreateStagedVoltageControlViewModel();
            ApplyDeviceSettingsButtonViewModel = buttonViewModelFactory.CreateApplyDeviceSettingsButtonViewModel();
            ConnectionStatusViewModel = deviceStatusViewModelFactory.CreateDeviceConnectedViewModel();
            LidStatusViewModel = deviceStatusViewModelFactory.CreateLidStatusViewModel();
            ApsStatusViewModel = deviceStatusViewModelFactory.CreateApsStatusViewModel();
            // Any state other than Connected, including Failed, counts as disconnected.
            IsDisconnected = _device.ConnectionState != ConnectionStatusType.Connected;
        }

        private void _deviceConnectionStatusChanged(object? sender, ConnectionStatusType e)
        {
            // Reads the device's current state rather than the event argument; both are expected
            // to agree.
            IsDisconnected = _device.ConnectionState != ConnectionStatusType.Connected;
            // The auto-property raises nothing on its own, so this explicit notification is what
            // lets bindings see the new value; the constructor's initial assignment needs none
            // because nothing can have subscribed yet.
            PropertyChanged?.Invoke(this, new(nameof(IsDisconnected)));
        }


        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
