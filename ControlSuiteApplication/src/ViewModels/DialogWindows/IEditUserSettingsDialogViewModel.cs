/*
 * Settings dialog view model: a choice from a list of SampleRates values with a flag that enables
 * selection, a done button and an output directory box.
 */
using ControlSuiteDomain.Entities;
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels.DialogWindows
{
    public interface IEditUserSettingsDialogViewModel : INotifyPropertyChanged
    {
        public bool SampleRateSelectionIsEnabled { get; set; }
        public List<SampleRates> AvailableSampleRates { get;}
        public SampleRates SelectedSampleRate { get;set; }
        IBrirorexTextButtonViewModel DoneButtonViewModel { get; }
        IRecordingDetailsDirectoryBoxViewModel OutputDirectoryBoxViewModel { get; }

        /// <summary>
        /// Firmware members: the update button, two display messages and a flag set while an update
        /// is in progress.
        /// </summary>
        IBrirorexTextButtonViewModel UpdateFirmwareButtonViewModel { get; }
        string FirmwareInformationMessage { get; }
        string FirmwareVersionMessage { get; }
        bool IsUpdateInProgress { get; }
    }
}
