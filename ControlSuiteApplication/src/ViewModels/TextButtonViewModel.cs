/*
 * Plain button view model with caller-supplied text and command; only IsEnabled raises
 * PropertyChanged, so later ButtonText or ClickAction changes are not announced.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace ControlSuiteApplication.ViewModels
{
    public class TextButtonViewModel : IBrirorexTextButtonViewModel
    {
        /// <summary>
        /// Enabled by default until a caller sets it.
        /// </summary>
        private bool _isEnabled = true;
        public TextButtonViewModel(string buttonText, ICommand clickAction)
        {
            ButtonText = buttonText;
            ClickAction = clickAction;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));

            }
        }
        public string ButtonText { get; set; }
        public ICommand? ClickAction { get; set; }
    }
}
