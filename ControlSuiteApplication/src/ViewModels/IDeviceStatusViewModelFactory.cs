/*
 * Factory contract for the lid, device-connected and Aps status view models.
 */
namespace ControlSuiteApplication.ViewModels
{
    public interface IDeviceStatusViewModelFactory
    {
        IDeviceStatusViewModel CreateLidStatusViewModel();
        IDeviceStatusViewModel CreateDeviceConnectedViewModel();
        IDeviceStatusViewModel CreateApsStatusViewModel();
    }
}
