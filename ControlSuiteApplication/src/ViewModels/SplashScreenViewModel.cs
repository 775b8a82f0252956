/*
 * Holds one prompt string for the splash screen and raises PropertyChanged on every assignment,
 * even an unchanged one, so bound text refreshes.
 */
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels
{
    public class SplashScreenViewModel : INotifyPropertyChanged
    {
        private string _promptInfo;
        public event PropertyChangedEventHandler? PropertyChanged;

        public string PromptInfo
        {
            get { return _promptInfo; }
            set 
            {
                _promptInfo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PromptInfo)));
            }
        }

        public SplashScreenViewModel()
        {

        }

    }
}
