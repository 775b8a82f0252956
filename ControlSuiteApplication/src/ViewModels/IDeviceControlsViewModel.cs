/*
 * Device controls panel: settable staged voltage and pressure entries, an apply-settings button,
 * status view models for connection, lid and Aps, and a disconnected flag.
 */
namespace ControlSuiteApplication.ViewModels
{
    public interface IDeviceControlsViewModel
    {
        bool IsDisconnected { get; }
        IStagedTextBoxDeviceControl StagedVoltageViewModel { get; set; }
        IStagedTextBoxDeviceControl StagedPressureViewModel { get; set; }
        IBrirorexTextButtonViewModel ApplyDeviceSettingsButtonViewModel { get; }
        IDeviceStatusViewModel ConnectionStatusViewModel { get; }
        IDeviceStatusViewModel LidStatusViewModel { get; }
        IDeviceStatusViewModel ApsStatusViewModel { get; }
    }

}
