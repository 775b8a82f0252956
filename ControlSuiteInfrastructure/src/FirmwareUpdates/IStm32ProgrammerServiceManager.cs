/*
 * Connects to a DFU device within a timeout and flashes a hex file, returning success plus output
 * text.
 */
namespace ControlSuiteInfrastructure.Services.FirmwareUpdates;

public interface IStm32ProgrammerServiceManager
{
    Task<bool> TryConnectAvailableDfuDeviceAsync(TimeSpan timeout);
    Task<(bool success, string output)> FlashDeviceAsync(string hexFilePath);
}
