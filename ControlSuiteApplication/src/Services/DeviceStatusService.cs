using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;

namespace ControlSuiteApplication.Services
{
	/// <summary>
	/// Tracks whether the device has reached its target pressure and voltage within
	/// a tolerance of the larger of a percentage of the target and <see cref="PressureToleranceFloor_Pa"/>/<see cref="VoltageToleranceFloor_mV"/>.
	/// The floors matter at low targets, where a pure percentage would demand an unstable setpoint.
	/// Exposes current state on demand and raises events on change.
	/// </summary>
	public class DeviceStatusService : IDeviceStatusService
	{
		private readonly IDevice _device;

		// Minimum tolerance in raw device units, used whenever it is larger than the percentage
		// tolerance.
		private const double PressureToleranceFloor_Pa = 2d;
		private const double VoltageToleranceFloor_mV = 2d;
		
		public bool PressureReached => _pressureReached;
		public bool VoltageReached => _voltageReached;

		public event EventHandler<bool> DevicePressureReached;
		public event EventHandler<bool> DeviceVoltageReached;

		private double _pressureThresholdPercentage = 0.03;
		private double _voltageThresholdPercentage = 0.03;
		
		private bool _pressureReached;
		private bool _voltageReached;

		public DeviceStatusService(IDevice device)
		{
			_device = device;
			// Initial state is read directly without raising events, so subscribers see only later
			// changes.
			_pressureReached = _isLivePressureReached();
			_voltageReached = _isLiveVoltageReached();
			
			_device.LivePressureChanged += _onLivePressureChanged;
			_device.LiveVoltageChanged += _onLiveVoltageChanged;

			_device.DeviceSettingsChanged += _onDeviceSettingChanged;
		}
		
		private bool _isLivePressureReached()
		{
			// Example: target 100 Pa gives max(3, 2) = 3 Pa, so 97 to 103 Pa counts as reached;
			// target 0 Pa falls back to the 2 Pa floor.
			double tolerance = Math.Max(_pressureThresholdPercentage * Math.Abs(_device.DeviceSettings.TargetPressure_Pa), PressureToleranceFloor_Pa);

			// is difference between target pressure and live pressure, so there is some tolerance to say traction is reached
			return Math.Abs(_device.DeviceSettings.TargetPressure_Pa - _device.LivePressure) <= tolerance;
		}

		private bool _isLiveVoltageReached()
		{
			// Abs keeps the tolerance positive for negative voltage targets: -500 mV gives 15 mV.
			double tolerance = Math.Max(_voltageThresholdPercentage * Math.Abs(_device.DeviceSettings.TargetVoltage_mV), VoltageToleranceFloor_mV);
			
			// is difference between target voltage and live voltage, so there is some tolerance to say traction is reached
			return Math.Abs(_device.DeviceSettings.TargetVoltage_mV - _device.LiveVoltage) <= tolerance;
		}
		
		/// <summary>
		/// The event argument is unused; the live value is read back from the device so the
		/// settings-change path can reuse this method.
		/// </summary>
		private void _onLivePressureChanged(object sender, int livePressure)
		{
			bool currentState = _isLivePressureReached();
			
			// Only update and trigger when the state actually changes
			if (currentState != _pressureReached)
			{
				_pressureReached = currentState;
				DevicePressureReached?.Invoke(this, currentState);
			}
		}

		private void _onLiveVoltageChanged(object sender, int liveVoltage)
		{
			bool currentState = _isLiveVoltageReached();
			
			// Only update and trigger when the state actually changes
			if (currentState != _voltageReached)
			{
				_voltageReached = currentState;
				DeviceVoltageReached?.Invoke(this, currentState);
			}
		}

		/// <summary>
		/// A new target can flip the reached state without any live value changing, so both checks
		/// are rerun here.
		/// </summary>
		private void _onDeviceSettingChanged(object sender, DeviceSettings deviceSettings)
		{
			// Only handle status checking, device handles setting new values
			_onLivePressureChanged(sender, _device.LivePressure);
			_onLiveVoltageChanged(sender, _device.LiveVoltage);
		}
	}
}
