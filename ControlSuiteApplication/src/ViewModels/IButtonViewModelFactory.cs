/*
 * Factory contract for button view models. Text buttons cover start/stop, firmware update,
 * applying device settings and a dialog's done button, which takes its dialog prompt. Image
 * buttons cover pause/resume, cancel recording and user settings. One text-image button resets the
 * plots.
 */
using DraroBex.DialogWindowPrompts;

namespace ControlSuiteApplication.ViewModels
{
    public interface IButtonViewModelFactory
    {
        IBrirorexTextButtonViewModel CreateStartStopButtonViewModel();
        IBrirorexTextButtonViewModel CreateUpdateFirmwareButtonViewModel();
        IBrirorexImageButtonViewModel CreatePauseResumeButtonViewModel();
        IBrirorexImageButtonViewModel CreateCancelRecordingButtonViewModel();
        IBrirorexTextButtonViewModel CreateApplyDeviceSettingsButtonViewModel();
        IBrirorexTextButtonViewModel CreateDialogWindowDoneButtonViewModel(IDialogWindowPrompt dialog);
        IBrirorexImageButtonViewModel CreateUserSettingsButtonViewModel();
        IBrirorexTextImageButtonViewModel CreateResetPlotsButtonViewModel();

    }
}
