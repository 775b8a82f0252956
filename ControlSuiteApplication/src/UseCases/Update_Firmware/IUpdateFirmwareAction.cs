/*
 * Exposes one ICommand property for updating firmware.
 */
using System.Windows.Input;

namespace ControlSuiteApplication.UseCases.Update_Firmware
{
    public interface IUpdateFirmwareAction
    {
        ICommand UpdateFirmwareCommand { get; }
    }
}
