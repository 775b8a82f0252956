/*
 * Groups the live blockade count and blockade rate displays with a disconnected flag.
 */
namespace ControlSuiteApplication.ViewModels
{
    public interface IBlockadeDetailsViewModel
    {
        bool IsDisconnected { get; }
        ILiveDevicePropertyViewModel LiveBlockadeCountViewModel { get; }
        ILiveDevicePropertyViewModel LiveBlockadeRateViewModel { get; }
    }
}
