/*
 * Cancels the recording in progress once the user confirms it. The command built in the
 * constructor asks the window manager for confirmation, then runs the cancel sequence on a
 * thread-pool thread. The sequence marks the shared recording details as Cancelling and stops and
 * resets the session timer. It then stops the sample writer, deletes the recording's working
 * directory, and restarts trace analysis at the device's target sample rate before setting the
 * state to NotInRecording. The writer is awaited until it stops before the directory is deleted.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.ValueObjects;
using ControlSuiteInfrastructure.Services;
using ControlSuiteInfrastructure.Services.Directories;
using Microsoft.Extensions.Logging;
using ReactiveUI;

namespace ControlSuiteApplication.UseCases
{
    public class CancelRecordingAction : ICancelRecordingAction
    {
        private IDevice _device;
        private ITraceAnalysisTaskService _traceAnalysisTaskService;
        private IWorkingDirectoryService _workingDirectoryService;
        private IRecordingDetails _recordingDetails;
        private IWriteSamplesService _writeSamplesService;
        private readonly ILogger<CancelRecordingAction> _logger;
        private readonly IWindowManager _windowManager;

        public ICommand CancelRecordingCommand { get; }
        
        public CancelRecordingAction(IWorkingDirectoryService workingDirectoryService, IDevice device,
            ITraceAnalysisTaskService traceAnalysisTaskService,
            IRecordingDetails recordingDetails,
            IWriteSamplesService writeSamplesService,
            IWindowManager windowManager,
            ILogger<CancelRecordingAction> logger)
        {
            _logger = logger;
            _device = device;
            _traceAnalysisTaskService = traceAnalysisTaskService;
            _writeSamplesService = writeSamplesService;
            _workingDirectoryService = workingDirectoryService;
            _recordingDetails = recordingDetails;
            _windowManager = windowManager;
            // ReactiveCommand.CreateFromTask wraps the async method, and the command reports
            // CanExecute false while it runs, so repeated clicks don't start a second
            // cancellation.
            CancelRecordingCommand = ReactiveCommand.CreateFromTask(_confirmAndCancelRecording);
        }
        
        /// <summary>
        /// If the user declines, only a log entry is written and nothing about the recording
        /// changes.
        /// </summary>
        private async Task _confirmAndCancelRecording()
        {
            if (!await _windowManager.ConfirmCancelRecordingAsync())
            {
                _logger.LogInformation("Recording cancellation aborted by user.");
                return;
            }
            // Task.Run moves the stop, delete and restart work off the calling thread; awaiting it
            // keeps the command executing until the whole sequence finishes or throws.
            await Task.Run(_cancelRecording);
        }
        
        private async Task _cancelRecording()
        {
            try
            {
                _logger.LogInformation("Cancelling current recording...");
                // Cancelling is set before any service is stopped, so readers of the shared
                // recording details see the cancellation from the first step.
                _recordingDetails.CurrentRecordingState = RecordingState.Cancelling;
                _recordingDetails.CurrentSessionTimer.StopAndResetTimer();
                await _writeSamplesService.StopAsync();
                _logger.LogInformation("Stopped Writing samples from cancelled recording.");
                _workingDirectoryService.DeleteCurrentRecordingWorkingDirectory();
                _logger.LogInformation("Deleted recording files from cancelled recording.");
                // Stop is awaited before Start, so trace analysis is only restarted after the
                // previous run has finished stopping, using the device's current
                // TargetSampleRate_Hz.
                await _traceAnalysisTaskService.StopAsync();
                _traceAnalysisTaskService.Start(_device.DeviceSettings.TargetSampleRate_Hz);
                _logger.LogInformation("Restarted trace analysis task.");
                // Only reached when every step above succeeded.
                _recordingDetails.CurrentRecordingState = RecordingState.NotInRecording;
                _logger.LogInformation("Recording state set to NotInRecording.");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error occurred while cancelling recording.");
                // Rethrown so the command's error stream sees the failure; the state stays
                // Cancelling in that case.
                throw;
            }
        }
    }
}
