/*
 * Top banner state: a recording flag and the user settings image button view model.
 */
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels
{
    public interface ITopBannerViewModel : INotifyPropertyChanged
    {
        bool IsRecording { get; }
        IBrirorexImageButtonViewModel UserSettingsButtonViewModel { get; }
    }
}
