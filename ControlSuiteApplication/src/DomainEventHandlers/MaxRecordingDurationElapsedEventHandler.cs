/*
 * Ends a recording once its maximum duration has elapsed and returns the device to idle. The
 * constructor registers the handler with the event publisher but does not keep the publisher.
 * HandleEvent runs synchronously and blocks on each awaitable stop. It moves the recording state
 * to Saving, stops writing, copies the recording to the current output directory and clears the
 * working directory. It then restarts trace analysis and sets the state to NotInRecording.
 */
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.Events;
using ControlSuiteDomain.Services.Events;
using ControlSuiteInfrastructure.Services.Directories;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.DomainEventHandlers
{
    public class MaxRecordingDurationElapsedEventHandler : IDomainEventSubscriber<MaxRecordingDurationElapsedEvent>
    {
        private readonly IDevice _device;
        private readonly IWorkingDirectoryService _workingDirectoryService;
        private readonly IOutputDirectoryService _outputDirectoryService;
        private readonly IRecordingDetails _recordingDetails;
        private readonly ITraceAnalysisTaskService _traceAnalysisTaskService;
        private readonly IWriteSamplesService _writeSamplesService;
        private readonly ILogger<MaxRecordingDurationElapsedEventHandler> _logger;

        public MaxRecordingDurationElapsedEventHandler(ILogger<MaxRecordingDurationElapsedEventHandler> logger,
                                                       IDevice device, 
                                                       IWorkingDirectoryService workingDirectoryService,
                                                       IOutputDirectoryService outputDirectoryService,
                                                       ITraceAnalysisTaskService traceAnalysisTaskService,
                                                       IWriteSamplesService writeSamplesService,
                                                       IDomainEventPublisher domainEventPublisher,
                                                       IRecordingDetails recordingDetails)
        {
            _outputDirectoryService = outputDirectoryService;
            _recordingDetails = recordingDetails;
            _writeSamplesService = writeSamplesService;
            _traceAnalysisTaskService = traceAnalysisTaskService;
            _logger = logger;
            _device = device;
            _workingDirectoryService = workingDirectoryService;
            // Subscribing here means events reach the handler as soon as it is constructed;
            // nothing in this class unsubscribes it.
            domainEventPublisher.Subscribe(this);
        }

        public void HandleEvent(MaxRecordingDurationElapsedEvent domainEvent)
        {
            try
            {
                _logger.LogInformation("Max recording duration elapsed. Stopping and saving current recording...");

                // This is the first step in the try block, so the timer is already stopped and
                // reset even if a later step fails.
                _recordingDetails.CurrentSessionTimer.StopAndResetTimer();
                // Wait() blocks until writing ends and rethrows any task failure as an
                // AggregateException, which the catch below logs before saving. With
                // WriteSamplesService, stopping writes out the queued samples and returns the
                // borrowed sample file, which has to happen before the file is saved.
                _writeSamplesService.StopAsync().Wait();

                _logger.LogDebug("Stopped writing incoming samples");

                _recordingDetails.CurrentRecordingState = RecordingState.Saving;
                _logger.LogDebug("Recording state set to Saving.");

                IOutputDirectory outputDirectory = _outputDirectoryService.CurrentOutputDirectory;
                // The recording goes to whichever output directory is current now. Deleting the
                // working copy only afterwards means a failed save leaves those files in place.
                _workingDirectoryService.SaveRecordingToOutputDirectory(outputDirectory);
                _logger.LogInformation($"Saved recording file to output directory at {outputDirectory.Path}");

                _workingDirectoryService.DeleteCurrentRecordingWorkingDirectory();
                _logger.LogInformation("Deleted recording files from working directory.");

                // Trace analysis is stopped and started again at the device's current target
                // sample rate rather than resumed.
                _traceAnalysisTaskService.StopAsync().Wait();
                _traceAnalysisTaskService.Start(_device.DeviceSettings.TargetSampleRate_Hz);

                _logger.LogDebug("Trace Analysis restarted.");

                _recordingDetails.CurrentRecordingState = RecordingState.NotInRecording;
                _logger.LogDebug("Recording state set to NotInRecording.");
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so the remaining steps are skipped and
                // the recording state keeps the last value it was given.
                _logger.LogError(e, "Error handling MaxRecordingDurationElapsedEvent: {Message}", e.Message);
            }

        }

    }
}
