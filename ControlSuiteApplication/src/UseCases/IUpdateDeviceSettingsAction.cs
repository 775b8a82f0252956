/*
 * Declares awaitable device-settings update and pressure-zeroing operations, plus an update
 * command.
 */
using System.Windows.Input;

namespace ControlSuiteApplication.UseCases
{
    public interface IUpdateDeviceSettingsAction
    {
        Task UpdateDeviceSettingsAsync();
        Task SetPressureToZeroAsync();
        ICommand UpdateDeviceSettingsCommand { get; }
    }
}
