/*
 * Exposes a command that asks the user for a .hex file through the window manager, hands its path
 * to the device's firmware update and shows the outcome. An empty or cancelled pick ends the
 * command with no result dialog. Any exception from the picker, the update or the success dialog
 * is logged and reported as a failed update instead of propagating.
 */
using ControlSuiteDomain.Entities.Device;
using ControlSuiteInfrastructure.Services;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using System.Windows.Input;

namespace ControlSuiteApplication.UseCases.Update_Firmware
{
    public class UpdateFirmwareAction : IUpdateFirmwareAction
    {
        // Logging
        private readonly ILogger<UpdateFirmwareAction> _logger;

        private readonly IDevice _device;
        private readonly IWindowManager _windowManager;

        private async Task _updateFirmwareAsync()
        {
            try
            {
                _logger.LogInformation("Updating firmware...");

                // Prompt user to navigate to and select .hex file for the firmware update.
                _logger.LogInformation("Retrieving Hex File from User...");
                var hexFilePath = await _windowManager.OpenHexFilePickerAsync();

                // If they changed their mind, return to the menu
                if (String.IsNullOrEmpty(hexFilePath))
                {
                    // Returning here skips both result dialogs, so a cancel shows neither success
                    // nor failure.
                    _logger.LogInformation("User cancelled the prompt");
                    return;
                }

                _logger.LogInformation("User selected Hex File: {HexFilePath}", hexFilePath);

                // Call the method to update the firmware (does all the hex conversions, etc., through commands in the driver)
                _logger.LogInformation("Updating firmware...");
                await _device.UpdateDeviceFirmwareAsync(hexFilePath);
                _logger.LogInformation("Firmware updated successfully.");

                await _windowManager.ShowFirmwareUpdateResultAsync(true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while updating firmware.");
                // If showing this failure dialog itself throws, that exception escapes the
                // command.
                await _windowManager.ShowFirmwareUpdateResultAsync(false);
            }
        }

        public UpdateFirmwareAction(IDevice device, ILogger<UpdateFirmwareAction> logger, IWindowManager windowManager)
        {
            _device = device;
            _logger = logger;
            _windowManager = windowManager;

            // ReactiveCommand reports CanExecute as false while a run is in progress, so a bound
            // control cannot start a second update at the same time.
            UpdateFirmwareCommand = ReactiveCommand.CreateFromTask(_updateFirmwareAsync);
        }

        public ICommand UpdateFirmwareCommand { get; }
    }
}
