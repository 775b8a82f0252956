/*
 * Directory picker field: a browse command, an editable path, a heading, a watermark, and enabled
 * and validity flags, with change notification.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace ControlSuiteApplication.ViewModels
{
    public interface IRecordingDetailsDirectoryBoxViewModel : INotifyPropertyChanged
    {
        ICommand BrowseCommand { get; }
        string DirectoryPath { get; set; }
        bool IsEnabled { get; }
        string Heading { get; }
        string Watermark { get; }
        bool IsValid { get; }
    }
}
