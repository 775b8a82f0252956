using ControlSuiteApplication.UseCases.Connect_Handling_Actions;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Entities.Users;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.Services.Users;
using ControlSuiteDomain.ValueObjects;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.UseCases.Connect_Device;

/// <summary>
/// Serialises connect and reconnect attempts on the shared device: a manual connect and
/// drop-triggered reconnects never run together, and a status event that arrives during an attempt
/// is dropped rather than queued.
/// </summary>
public class ConnectionService : IConnectionService
{
	private bool _locked;
	private object _lock = new object();
	private readonly ILogger<ConnectionService> _logger;
	private readonly IUserSettingsRepository _userSettingsRepository;
	private readonly IDevice _device;
	private readonly IRecordingDetails _recordingDetails;
	private readonly IDisconnectServiceHandlerAction _disconnectServiceHandlerAction;
	private readonly IReconnectServiceHandlerAction _reconnectServiceHandlerAction;

	// Lock is only for connection attempts, to ensure only one connection attempt happens at any time
	private bool _tryLock()
	{
		lock (_lock)
		{
			// Non-blocking try: a second caller gets false at once instead of waiting for the
			// attempt in progress to finish.
			if (_locked)
				return false;
			
			_locked = true;
			return true;
		}
	}

	private void _releaseLock()
	{
		lock (_lock)
		{
			_locked = false;
		}
	}

	public ConnectionService(
		ILogger<ConnectionService> logger,
		IUserSettingsRepository userSettingsRepository,
		IDevice device,
		IRecordingDetails recordingDetails,
		IDisconnectServiceHandlerAction disconnectServiceHandlerAction,
		IReconnectServiceHandlerAction reconnectServiceHandlerAction)
	{
		_logger = logger;
		_userSettingsRepository = userSettingsRepository;
		_device = device;
		_recordingDetails = recordingDetails;
		_disconnectServiceHandlerAction = disconnectServiceHandlerAction;
		_reconnectServiceHandlerAction = reconnectServiceHandlerAction;

		_device.ConnectionStatusChanged += _connectionStatusChangedEventHandler;
		_device.FirmwareUpdateProgressChanged += _deviceFirmwareUpdateProgressChangedEventHandler;
		// User must click connect button to attempt initial connection
	}

	private void _deviceFirmwareUpdateProgressChangedEventHandler(object sender, bool inProgress)
	{
		if (inProgress)
		{
			// It will disconnect and reconnect as it updates, do not try to reconnect
			_device.ConnectionStatusChanged -= _connectionStatusChangedEventHandler;
		}
		else
		{
			// Re-subscribing when the update ends means a drop that happened during the update is
			// not handled until the next status change.
			_device.ConnectionStatusChanged += _connectionStatusChangedEventHandler;
		}
	}

	private void _connectionStatusChangedEventHandler(object sender, ConnectionStatusType connectionStatus)
	{
		// The handler returns at once; the work runs on the thread pool so a slow reconnect never
		// blocks the thread raising the device event.
		Task.Run(async () =>
			{
				_logger.LogInformation("Connection status changed to: {ConnectionStatus}", connectionStatus);
				// Connected and other statuses also take and release the lock, so an event
				// arriving during a manual connect is ignored too.
				if (!_tryLock())
				{
					_logger.LogWarning("Connection status changed event handler called when connect in progress. Ignoring this event.");
					return;
				}

				try
				{
					switch (connectionStatus)
					{
						case ConnectionStatusType.TimedOut:
							await _deviceTimedOutHandlerAsync();
							break;
						case ConnectionStatusType.Disconnected:
							await _deviceDisconnectedHandlerAsync();
							break;
					}
				}
				catch (Exception e)
				{
					// Nothing awaits this task, so a failed disconnect handling is logged here.
					_logger.LogError(e, "Error occurred when handling the connection status change");
				}
				finally
				{
					// Released on every path, so a failed handling does not block all later connects.
					_releaseLock();
				}
			}
		);
	}

	private async Task _deviceTimedOutHandlerAsync()
	{
		_logger.LogInformation("Device timed out. Pausing current recording.");
		
		// Recording is paused before the device is touched, so no samples are recorded across the
		// drop.
		await _disconnectServiceHandlerAction.HandleDisconnect();
		// A timed-out link is closed explicitly before reconnecting; a plain disconnect is already
		// closed.
		await _device.DisconnectAsync();
		await _connectDeviceAsync();
	}

	private async Task _deviceDisconnectedHandlerAsync()
	{
		_logger.LogInformation("Device disconnected. Pausing current recording.");
		
		await _disconnectServiceHandlerAction.HandleDisconnect();
		await _connectDeviceAsync();
	}

	// Call this to manually connect to the device
	public async Task ConnectDeviceAsync()
	{
		if (!_tryLock())
		{
			_logger.LogWarning("ConnectDeviceAsync called when connect in progress. Ignoring this call.");
			return;
		}

		try
		{
			await _connectDeviceAsync();
		}
		finally
		{
			// Released on every path, as in the status handler.
			_releaseLock();
		}
	}

	// Call this if you already have the lock and want to connect
	// Should not be called on UI thread as it could block
	private async Task _connectDeviceAsync()
	{
		try
		{
			_logger.LogInformation("Trying to connect to device...");

			UserSettings userSettings = await _userSettingsRepository.GetUserSettingsAsync();
			
			DeviceSettings deviceSettings = new DeviceSettings()
			{
				TargetCurrentRangeHigh = userSettings.TargetCurrentRangeIsHigh,
				TargetPressure_Pa = 0,
				TargetSampleRate_Hz = userSettings.TargetSampleRate_Hz,
				TargetVoltage_mV = userSettings.TargetVoltage_mV
			};

			await _device.ConnectAsync();
			_logger.LogInformation("Device connected.");

			string firmwareVersion = _device.FirmwareVersion;
			_logger.LogInformation("Device firmware version: " + firmwareVersion);
			
			_logger.LogInformation($"Telling device to update settings to {deviceSettings.TargetPressure_Pa}Pa, {deviceSettings.TargetSampleRate_Hz}Hz, {deviceSettings.TargetVoltage_mV}mV...");
			await _device.UpdateDeviceSettingsAsync(deviceSettings);
			_logger.LogInformation("Device updated it's settings.");
			
			await _device.SendStartSamplingCommandAsync();
			_logger.LogInformation("Device started sending sample packets.");

			// Recording is resumed only after sampling has restarted, so a resumed recording never
			// starts without data.
			if (_recordingDetails.CurrentRecordingState == RecordingState.RecordingDisconnect)
			{
				await _reconnectServiceHandlerAction.ReconnectAsync();
			}
		}
		catch (Exception e)
		{
			// A command that got no reply (a slow or busy link) is retried from a fresh port; any
			// other failure is only logged and waits for the next status event or a manual connect.
			_logger.LogError(e, "Error occurred when connecting to device");
			if (e is TimeoutException)
			{
				await _device.DisconnectAsync();
				await _connectDeviceAsync();
			}
		}
	}
}
