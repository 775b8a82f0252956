/*
 * Factory contract for live displays of pressure, voltage, RMS, blockade count and blockade rate,
 * all typed as ILiveDevicePropertyViewModel.
 */
namespace ControlSuiteApplication.ViewModels
{
    public interface ILiveDevicePropertyViewModelFactory
    {
        ILiveDevicePropertyViewModel CreateLivePressureViewModel();
        ILiveDevicePropertyViewModel CreateLiveVoltageViewModel();
        ILiveDevicePropertyViewModel CreateLiveRMSViewModel();
        ILiveDevicePropertyViewModel CreateLiveBlockadeCountViewModel();
        ILiveDevicePropertyViewModel CreateLiveBlockadeRateViewModel();
    }
}
