/*
 * Factory contract that builds the settings control view model from an existing firmware update
 * button and output directory box.
 */
namespace ControlSuiteApplication.ViewModels.UserControls
{
    public interface IUserControlViewModelFactory

    {
        IEditUserSettingsControlViewModel CreateEditUserSettingsViewModel
            (IBrirorexTextButtonViewModel updateFirmwareButtonViewModel, IRecordingDetailsDirectoryBoxViewModel outputDirectoryBoxViewModel);
    }
}
