/*
 * Factory contract that builds the user settings dialog view model from a dialog prompt, a button
 * factory and a directory box.
 */
using DraroBex.DialogWindowPrompts;

namespace ControlSuiteApplication.ViewModels.DialogWindows
{
    public interface IDialogWindowViewModelFactory
    {
        IEditUserSettingsDialogViewModel CreateEditAdvancedUserSettingsDialogWindowViewModel(IDialogWindowPrompt dialogWindowPrompt, IButtonViewModelFactory buttonViewModelFactory, IRecordingDetailsDirectoryBoxViewModel outputDirectoryBoxViewModel);
    }
}
