/*
 * Factory contract whose single method returns a device-settings update action.
 */
namespace ControlSuiteApplication.UseCases
{
    public interface IUpdateDeviceSettingsActionFactory
    {
        IUpdateDeviceSettingsAction CreateUpdateDeviceSettingsAction();
    }
}
