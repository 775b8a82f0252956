/*
 * Builds the application's button view models from dependencies injected once into its
 * constructor. Each Create method returns a new instance on every call, passing along only the
 * stored dependencies that button needs, so two calls give two independent view models wrapping
 * the same shared objects. CreateUserSettingsButtonViewModel composes another product of this
 * factory, a fresh firmware-update button view model, into the settings button. The dialog Done
 * button is built from a caller-supplied argument instead of stored state.
 */
using ControlSuiteApplication.UseCases;
using ControlSuiteApplication.UseCases.Update_Firmware;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteApplication.ViewModels.PauseResumeButtonStates;
using ControlSuiteApplication.Services;


namespace ControlSuiteApplication.ViewModels
{
    public class ButtonViewModelFactory : IButtonViewModelFactory
    {
        /// <summary>
        /// Held only to be forwarded to the view models created below. The factory itself reads
        /// nothing from these fields.
        /// </summary>
        private IRecordingDetails _recordingDetails;
        private IStartStopButtonActionFactory _startStopButtonActionFactory;
        private IRecordingDetailsViewModel _recordingDetailsViewModel;
        private TraceAnalysisState _traceAnalysisState;
        private IUpdateFirmwareActionFactory _updateFirmwareActionFactory;
        private IDevice _device;
        private IStateFactory _stateFactory;
        private ICancelRecordingActionFactory _cancelRecordingActionFactory;
        private StagedDeviceSettings _stagedDeviceSettings;
        private IUpdateDeviceSettingsActionFactory _updateDeviceSettingsActionFactory;
        private IDeviceStatusService _deviceStatusService;
        private IPlotSynchronisationService _plotSynchronisationService;
        private IRecordingDetailsDirectoryBoxViewModel _outputDirectoryBoxViewModel;


        /// <summary>
        /// Stores each of the thirteen arguments unchanged, with no validation.
        /// </summary>
        public ButtonViewModelFactory(
            IRecordingDetails recordingDetails, 
            IStartStopButtonActionFactory startStopButtonActionFactory, 
            IRecordingDetailsViewModel recordingDetailsViewModel,
            TraceAnalysisState traceAnalysisState,
            IUpdateFirmwareActionFactory updateFirmwareActionFactory,
            IDevice device,
            IStateFactory stateFactory,
            ICancelRecordingActionFactory cancelRecordingActionFactory,
            StagedDeviceSettings stagedDeviceSettings,
            IUpdateDeviceSettingsActionFactory updateDeviceSettingsActionFactory,
            IDeviceStatusService deviceStatusService,
            IPlotSynchronisationService plotSynchronisationService,
            IRecordingDetailsDirectoryBoxViewModel outputDirectoryBoxViewModel)
        {
            _recordingDetails = recordingDetails;
            _startStopButtonActionFactory = startStopButtonActionFactory;
            _recordingDetailsViewModel = recordingDetailsViewModel;
            _traceAnalysisState = traceAnalysisState;
            _updateFirmwareActionFactory = updateFirmwareActionFactory;
            _device = device;
            _stateFactory = stateFactory;
            _cancelRecordingActionFactory = cancelRecordingActionFactory;
            _stagedDeviceSettings = stagedDeviceSettings;
            _updateDeviceSettingsActionFactory = updateDeviceSettingsActionFactory;
            _deviceStatusService = deviceStatusService;
            _plotSynchronisationService = plotSynchronisationService;
            _outputDirectoryBoxViewModel = outputDirectoryBoxViewModel;
        }
        
        /// <summary>
        /// The start/stop button receives the widest set of dependencies, including the recording
        /// details view model and the device status service.
        /// </summary>
        public IBrirorexTextButtonViewModel CreateStartStopButtonViewModel()
        {
            return new StartStopButtonViewModel(_startStopButtonActionFactory, _recordingDetailsViewModel, _recordingDetails, _traceAnalysisState, _device, _deviceStatusService);
        }

        public IBrirorexTextButtonViewModel CreateUpdateFirmwareButtonViewModel()
        {
            return new UpdateFirmwareButtonViewModel(_recordingDetails, _updateFirmwareActionFactory, _device);
        }

        public IBrirorexImageButtonViewModel CreatePauseResumeButtonViewModel()
        {
            // The pause/resume button gets the state factory along with recording details and
            // device status.
            return new PauseResumeButtonViewModel(_recordingDetails, _stateFactory, _deviceStatusService);
        }

        public IBrirorexImageButtonViewModel CreateCancelRecordingButtonViewModel()
        {
            return new CancelRecordingButtonViewModel(_cancelRecordingActionFactory, _recordingDetails);
        }

        public IBrirorexTextButtonViewModel CreateApplyDeviceSettingsButtonViewModel()
        {
            // Each call creates an Apply button whose constructor subscribes to events on the
            // staged settings, recording details and device. Calling this repeatedly therefore
            // adds more subscribers to those same objects.
            return new ApplyDeviceSettingsButtonViewModel(_stagedDeviceSettings, _updateDeviceSettingsActionFactory, _recordingDetails, _device);
        }

        /// <summary>
        /// The dialog prompt is passed straight through, and none of the stored dependencies are
        /// used.
        /// </summary>
        public IBrirorexTextButtonViewModel CreateDialogWindowDoneButtonViewModel(DraroBex.DialogWindowPrompts.IDialogWindowPrompt dialog)
        {
            return new DialogWindows.DialogWindowDoneButtonViewModel(dialog);
        }

        public IBrirorexImageButtonViewModel CreateUserSettingsButtonViewModel()
        {
            // A new firmware button view model is made for each settings button, separate from any
            // created directly through CreateUpdateFirmwareButtonViewModel.
            var updateFirmwareViewModel = CreateUpdateFirmwareButtonViewModel();
            return new UserSettingsButtonViewModel(_device, _recordingDetails, updateFirmwareViewModel, _outputDirectoryBoxViewModel);
        }

        public IBrirorexTextImageButtonViewModel CreateResetPlotsButtonViewModel()
        {
            // Only the reset-plots button receives the plot synchronisation service.
            return new TopBanner.Buttons.ResetPlotsButtonViewModel(_device, _recordingDetails, _traceAnalysisState, _plotSynchronisationService);
        }




    }
}
