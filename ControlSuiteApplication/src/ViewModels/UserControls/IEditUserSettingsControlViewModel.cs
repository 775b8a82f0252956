/*
 * Has the same members as the edit user settings dialog view model except the done button. These
 * are the sample rate list, the selection and its enabling flag, the output directory box, the
 * firmware update button, two firmware messages and the progress flag.
 */
using ControlSuiteDomain.Entities;
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels.UserControls
{
    public interface IEditUserSettingsControlViewModel : INotifyPropertyChanged
    {
        public bool SampleRateSelectionIsEnabled { get; set; }
        public List<SampleRates> AvailableSampleRates { get; }
        public SampleRates SelectedSampleRate { get; set; }
        IRecordingDetailsDirectoryBoxViewModel OutputDirectoryBoxViewModel { get; }

        IBrirorexTextButtonViewModel UpdateFirmwareButtonViewModel { get; }
        string FirmwareInformationMessage { get;  }
        string FirmwareVersionMessage { get;  }
        bool IsUpdateInProgress { get; }
    }
}
