/*
 * A Done button view model whose command closes the dialog prompt passed to its constructor; it
 * starts enabled with the text Done, and nothing in it raises PropertyChanged.
 */
using System.ComponentModel;
using System.Windows.Input;
using DraroBex.DialogWindowPrompts;
using ReactiveUI;

namespace ControlSuiteApplication.ViewModels.DialogWindows
{
    public class DialogWindowDoneButtonViewModel : IBrirorexTextButtonViewModel
    {
        public DialogWindowDoneButtonViewModel(IDialogWindowPrompt dialog)
        {
            ButtonText = "Done";
            IsEnabled = true;
            ClickAction = ReactiveCommand.Create(dialog.Close);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ButtonText { get; set; }
        public ICommand ClickAction { get; set; }
        public bool IsEnabled { get; set; }
    }
}
