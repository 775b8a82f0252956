/*
 * Provides the command that ends a recording and saves it. The command runs the stop sequence on
 * the thread pool. Under the transition lock it stops the session timer, clears
 * resume-on-reconnect and sets Saving. Outside the lock it then stops sample writing, saves the
 * working directory into the current output directory, deletes the working directory, restarts
 * trace analysis with the device's target sample rate and sets NotInRecording. Errors are logged
 * and rethrown to the command.
 */
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteInfrastructure.Services.Directories;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using System.Windows.Input;

namespace ControlSuiteApplication.UseCases
{
    public class StopRecordingAction : IStopRecordingAction
    {
        // Device
        private IDevice _device;

        // Directory Services
        private IWorkingDirectoryService _workingDirectoryService;
        private IOutputDirectoryService _outputDirectoryService;

        // Entities
        private IRecordingDetails _recordingDetails;

        // Services
        private IWriteSamplesService _writeSamplesService;
        private ITraceAnalysisTaskService _traceAnalysisTaskService;
        private readonly IRecordingTransitionLock _transitionLock;

        // Logging
        private readonly ILogger<StopRecordingAction> _logger;

        /// <summary>
        /// The lock covers only the switch to Saving, and the long write, save and delete steps run
        /// without it. A lid or connect event handled meanwhile finds Saving, which none of those
        /// handlers act on.
        /// </summary>
        private async Task _stopRecording()
        {
            try
            {
                // Stop recording and write samples.
                _logger.LogInformation("Stopping and saving current recording...");

                // Acquire transition lock and update state
                await _transitionLock.WaitAsync();
                try
                {
                    // StopAndResetTimer ends the session's time count, unlike the PauseTimer used
                    // by the lid and disconnect handlers.
                    _recordingDetails.CurrentSessionTimer.StopAndResetTimer();
                    // The flag is cleared so that one left by an earlier disconnect cannot make a
                    // later reconnect resume.
                    _device.ResumeRecordingOnReconnect = false;
                    _recordingDetails.CurrentRecordingState = RecordingState.Saving;
                }
                finally
                {
                    _transitionLock.Release();
                }

                _logger.LogInformation("Recording state set to Saving.");

                // Wait for currently buffered samples to stop writing to app data, stop the writing task
                await _writeSamplesService.StopAsync();
                _logger.LogInformation("Stopped writing incoming samples");

                // Save recording after all samples added to file stream
                var outputDir = _outputDirectoryService.CurrentOutputDirectory;
                // The working directory is captured before it is deleted so its path can still be
                // logged afterwards.
                var workingDir = _workingDirectoryService.CurrentRecordingWorkingDirectory;
                _workingDirectoryService.SaveRecordingToOutputDirectory(outputDir);
                _logger.LogInformation("Saved recording archive to output directory at " + outputDir.Path);

                // Delete everything in the current recording working directory
                _workingDirectoryService.DeleteCurrentRecordingWorkingDirectory();
                _logger.LogInformation("Deleted working directory and contents at " + workingDir.Path);

                // Trace analysis is stopped and started fresh rather than resumed, picking up the
                // device's current target rate.
                await _traceAnalysisTaskService.StopAsync();
                _traceAnalysisTaskService.Start(_device.DeviceSettings.TargetSampleRate_Hz);
                _logger.LogInformation("Trace Analysis restarted.");

                // This is written without the lock; if any earlier step throws, the state stays
                // Saving.
                _recordingDetails.CurrentRecordingState = RecordingState.NotInRecording;
                _logger.LogInformation("Recording state set to NotInRecording.");
            } catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while stopping recording.");
                throw;
            }

        }

        public StopRecordingAction(IOutputDirectoryService outputDirectoryService, IWorkingDirectoryService workingDirectoryService, IDevice device, IRecordingDetails recordingDetails, IWriteSamplesService writeSamplesService, ITraceAnalysisTaskService traceAnalysisTaskService, IRecordingTransitionLock transitionLock, ILogger<StopRecordingAction> logger)
        {
            // Directory Services
            _outputDirectoryService = outputDirectoryService;
            _workingDirectoryService = workingDirectoryService;

            // Logging
            _logger = logger;

            // Entities
            _device = device;
            _recordingDetails = recordingDetails;

            // Services
            _writeSamplesService = writeSamplesService;
            _traceAnalysisTaskService = traceAnalysisTaskService;
            _transitionLock = transitionLock;

            // Commands
            StopRecordingCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // Task.Run keeps the stop sequence off the caller's thread, and the command
                // completes only when the whole sequence has finished or thrown.
                await Task.Run(_stopRecording);
            });
        }

        public ICommand StopRecordingCommand { get; }
    }
}
