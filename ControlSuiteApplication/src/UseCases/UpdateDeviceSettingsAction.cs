/*
 * Applies device settings in two ways. UpdateDeviceSettingsAsync copies the staged pressure,
 * current range, sample rate and voltage into the saved user settings, sends them to the device
 * and then updates the trace analysis sample frequency. SetPressureToZeroAsync saves and sends a
 * pressure of zero and takes the other values from the saved user settings. Both persist the user
 * settings before contacting the device, and both log and rethrow any failure.
 */
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using System.Windows.Input;
using ReactiveUI;
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Services.Users;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.UseCases
{
public class UpdateDeviceSettingsAction : IUpdateDeviceSettingsAction
	{
	   
		IDevice _device;
		StagedDeviceSettings _stagedDeviceSettings;
		ITraceAnalysisTaskService _traceAnalysisTaskService;
		IUserSettingsRepository _userSettingsRepository;
		private readonly ILogger<UpdateDeviceSettingsAction> _logger;

		public UpdateDeviceSettingsAction (
			IDevice device, 
			ITraceAnalysisTaskService traceAnalysisTaskService,
			IUserSettingsRepository userSettingsRepository,
			ILogger<UpdateDeviceSettingsAction> logger,StagedDeviceSettings stagedDeviceSettings)
		{
            _stagedDeviceSettings = stagedDeviceSettings;
            _logger = logger;

            _device = device;
            _traceAnalysisTaskService = traceAnalysisTaskService;
			_userSettingsRepository = userSettingsRepository;


			// Only UpdateDeviceSettingsAsync is bound to the command; SetPressureToZeroAsync is
			// called directly.
			UpdateDeviceSettingsCommand = ReactiveCommand.CreateFromTask(UpdateDeviceSettingsAsync);
		}
		public ICommand UpdateDeviceSettingsCommand { get; }

        public async Task UpdateDeviceSettingsAsync()
		{
			try
			{
				_logger.LogInformation("Updating device settings...");

				var userSettings = await _userSettingsRepository.GetUserSettingsAsync();
				_logger.LogInformation("Loaded user settings.");


				// The staged settings are converted once, and the same DeviceSettings object feeds
				// the user settings, the device update and the trace analysis rate, so all three
				// get identical values.
				var stagedAsDeviceSettings = _stagedDeviceSettings.ToDeviceSettings();

                userSettings.TargetPressure_Pa = stagedAsDeviceSettings.TargetPressure_Pa;
                // The user settings call this flag TargetCurrentRangeIsHigh, while DeviceSettings
                // calls it TargetCurrentRangeHigh.
                userSettings.TargetCurrentRangeIsHigh = stagedAsDeviceSettings.TargetCurrentRangeHigh;
                userSettings.TargetSampleRate_Hz = stagedAsDeviceSettings.TargetSampleRate_Hz;
                userSettings.TargetVoltage_mV = stagedAsDeviceSettings.TargetVoltage_mV;
                // The settings are saved before the device call, so if the device update or the
                // trace-analysis update throws, the saved file already holds the new values.
                await _userSettingsRepository.UpdateUserSettingsAsync(userSettings);

				_logger.LogInformation("Saved new device settings to user settings file.");

				_logger.LogInformation($"Telling device to update settings to {stagedAsDeviceSettings.TargetPressure_Pa}Pa, {stagedAsDeviceSettings.TargetSampleRate_Hz}Hz, {stagedAsDeviceSettings.TargetVoltage_mV}mV...");

                await _device.UpdateDeviceSettingsAsync(deviceSettings: stagedAsDeviceSettings);

				_logger.LogInformation("Brirorex device updated its settings.");

				await _traceAnalysisTaskService.UpdateTraceAnalysisSampleFrequencyAsync(stagedAsDeviceSettings.TargetSampleRate_Hz);

				_logger.LogInformation("Updated trace analysis to reflect new sample rate");
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error occurred while updating _device settings.");
				throw;
			}
		}

        public async Task SetPressureToZeroAsync()
        {
            try
            {
                _logger.LogInformation("User requested to set pressure to zero. Updating device settings...");

                var currentUserSetings = await _userSettingsRepository.GetUserSettingsAsync();
                _logger.LogDebug("Loaded user settings.");

                currentUserSetings.TargetPressure_Pa = 0;
                // The staged pressure is zeroed along with the saved value, so the staged settings
                // match what is sent to the device.
                _stagedDeviceSettings.Pressure.Value = 0;
                await _userSettingsRepository.UpdateUserSettingsAsync(currentUserSetings);

                _logger.LogDebug("Saved new device settings to user settings file.");

                _logger.LogDebug("Telling device to set pressure to 0 Pa");

                // Apart from pressure, every value comes from the saved user settings rather than
                // from the staged settings, and no trace-analysis update follows.
                var settings = new DeviceSettings()
                {
                    TargetPressure_Pa = 0,
                    TargetCurrentRangeHigh = currentUserSetings.TargetCurrentRangeIsHigh,
                    TargetSampleRate_Hz = currentUserSetings.TargetSampleRate_Hz,
                    TargetVoltage_mV = currentUserSetings.TargetVoltage_mV
                };

                await _device.UpdateDeviceSettingsAsync(deviceSettings: settings );

                _logger.LogDebug("Brirorex device updated its settings.");
            }
            catch
            {
                _logger.LogError("Error occurred while zeroing pressure.");
                throw;
            }
        }
    }
}
