/*
 * Factory contract whose single method returns a firmware update action.
 */
namespace ControlSuiteApplication.UseCases.Update_Firmware
{
    public interface IUpdateFirmwareActionFactory
    {
        IUpdateFirmwareAction CreateUpdateFirmwareAction();
    }
}
