/*
 * Builds the staged voltage, staged pressure and runtime view models from dependencies captured
 * once in the constructor, so each product shares the same staged settings, device and recording
 * details. The voltage and runtime controls are built directly. The pressure control is assembled
 * in steps: a task-based ReactiveCommand wraps the zero-pressure operation, a Zero button view
 * model is built around that command, and the button is passed into the pressure control.
 */
using ControlSuiteApplication.UseCases;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ReactiveUI;

namespace ControlSuiteApplication.ViewModels
{
    /// <summary>
    /// Creates the staged control view models; every staged control shares the same
    /// StagedDeviceSettings, so edits in one are visible to the Apply button.
    /// </summary>
    public class DeviceControlViewModelFactory : IDeviceControlViewModelFactory
    {
        private StagedDeviceSettings _staged;
        private IDevice _device;
        private IRecordingDetails _recordingDetails;
        private IUpdateDeviceSettingsActionFactory _updateDeviceSettingsActionFactory;

        public DeviceControlViewModelFactory(
            StagedDeviceSettings staged, 
            IDevice device, 
            TraceAnalysisState traceAnalysisState, 
            IRecordingDetails recordingDetails, 
            IUpdateDeviceSettingsActionFactory updateDeviceSettingsActionFactory)
        {
            _staged = staged;
            _device = device;
            _recordingDetails = recordingDetails;
            _updateDeviceSettingsActionFactory = updateDeviceSettingsActionFactory;
        }

        public IStagedTextBoxDeviceControl CreateStagedVoltageControlViewModel()
        {
            // The voltage control receives no device, so only recording state changes alter its
            // enabled state.
            return new StagedVoltageDeviceControlViewModel(_staged, _recordingDetails);
        }

        public IStagedTextBoxDeviceControl CreateStagedPressureControlViewModel()
        {
            // Zeroing goes through its own action instance, separate from the Apply button's.
            var command = ReactiveCommand.CreateFromTask(
                _updateDeviceSettingsActionFactory.CreateUpdateDeviceSettingsAction().SetPressureToZeroAsync);
            var textButton = new ZeroPressureTextButtonViewModel(_recordingDetails, _device, "Zero", command, true);
            return new StagedPressureDeviceControlViewModel(textButton,  _staged, _device, _recordingDetails);
        }

        public ITextWithIndicatorViewModel CreateRunTimeControlViewModel()
        {
            // The runtime readout depends only on recording details for its state and timer.
            return new RunTimeDeviceControlViewModel(_recordingDetails);
        }
    }
}
