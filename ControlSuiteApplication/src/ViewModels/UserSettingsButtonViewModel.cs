/*
 * Exposes an image button that is enabled from construction. Its ReactiveUI click command runs an
 * empty action. IsEnabled has a private setter and is assigned only in the constructor, so it
 * never changes and no property change is ever raised.
 */
using System.ComponentModel;
using System.Windows.Input;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ReactiveUI;

namespace ControlSuiteApplication.ViewModels;

public class UserSettingsButtonViewModel : IBrirorexImageButtonViewModel
{
    private readonly IDevice _device;
    private readonly IRecordingDetails _recordingDetails;
    
    public event PropertyChangedEventHandler? PropertyChanged;

    public UserSettingsButtonViewModel(IDevice device, IRecordingDetails recordingDetails, IBrirorexTextButtonViewModel updateFirmwareButtonViewModel, IRecordingDetailsDirectoryBoxViewModel outputDirectoryBoxViewModel)
    {
        _device = device;
        _recordingDetails = recordingDetails;
        ClickAction = ReactiveCommand.Create(() => { });
        IsEnabled = true;
    }

    public bool IsEnabled { get; private set; }

    public ICommand ClickAction { get; }
}
