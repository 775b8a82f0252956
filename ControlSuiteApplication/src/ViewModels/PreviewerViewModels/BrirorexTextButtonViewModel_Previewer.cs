/*
 * Supplies fixed preview data for a text button: the label "Mock Button", an enabled state and a
 * command that does nothing. PropertyChanged is never raised.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ReactiveUI;
using System.ComponentModel;
using System.Windows.Input;

namespace ControlSuiteApplication.ViewModels.PreviewerViewModels
{
    public class BrirorexTextButtonViewModel_Previewer : IBrirorexTextButtonViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ICommand ClickAction { get; set; } = ReactiveCommand.Create(() => { });
        public string ButtonText { get; set; } = "Mock Button";
        public bool IsEnabled { get; set; } = true;
    }
}
