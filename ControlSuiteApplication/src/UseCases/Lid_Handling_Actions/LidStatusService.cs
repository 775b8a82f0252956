/*
 * Reacts to the device's lid-status event by pausing the recording or re-enabling resume. Each
 * change runs on the thread pool under the transition lock that the connect and stop actions also
 * take. Opening the lid during active recording pauses sample writing, trace analysis and the
 * session timer and sets RecordingLidOpen. Opening it while paused only sets RecordingLidOpen.
 * Closing it moves RecordingLidOpen back to RecordingPaused, so capture never restarts by itself.
 * The constructor subscribes to the event, so lid changes are only handled once this service has
 * been resolved, which the startup routine does.
 */
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.UseCases.Lid_Handling_Actions
{
    public class LidStatusService : ILidStatusService
    {
        // Device
        private readonly IDevice _device;

        // Services
        private readonly IWriteSamplesService _writeSamplesService;
        private readonly ITraceAnalysisTaskService _traceAnalysisTaskService;
        private readonly IRecordingTransitionLock _transitionLock;

        // Entity
        private readonly IRecordingDetails _recordingDetails;

        // Logging
        private readonly ILogger<LidStatusService> _logger;

        /// <summary>
        /// Constructing the service also wires it to the device, so resolving it once is enough for
        /// it to take effect.
        /// </summary>
        public LidStatusService(IDevice device, IWriteSamplesService writeSamplesService, ITraceAnalysisTaskService traceAnalysisTaskService, IRecordingDetails recordingDetails, IRecordingTransitionLock transitionLock, ILogger<LidStatusService> logger)
        {
            _device = device;
            _writeSamplesService = writeSamplesService;
            _traceAnalysisTaskService = traceAnalysisTaskService;
            _recordingDetails = recordingDetails;
            _transitionLock = transitionLock;
            _logger = logger;
            // Register event handler
            _device.LidStatusChanged += _lidStatusChangedEventHandler;
        }

        /// <summary>
        /// This is only called from the event handler, with the transition lock already held.
        /// </summary>
        private async Task _handleLidOpenedAsync()
        {

            switch (_recordingDetails.CurrentRecordingState)
            {
                // Both pause calls are awaited before the state changes, so RecordingLidOpen is
                // set only after they have completed.
                case RecordingState.RecordingInProgress:
                    _logger.LogInformation("Lid opened during active recording. Pausing recording...");
                    await _writeSamplesService.PauseAsync();
                    _logger.LogInformation("Stopped writing samples from current recording.");

                    await _traceAnalysisTaskService.PauseAsync();
                    _logger.LogInformation("Trace Analysis paused.");

                    // Pause the session timer
                    // NOTE: should NOT stop and reset, and should NOT count as a pause
                    _recordingDetails.CurrentSessionTimer.PauseTimer();

                    _recordingDetails.CurrentRecordingState = RecordingState.RecordingLidOpen;
                    _logger.LogInformation("Recording state set to RecordingLidOpen.");
                    break;
                // Nothing is running here to pause; switching to RecordingLidOpen is itself what
                // takes away the resume option until the lid closes.
                case RecordingState.RecordingPaused:
                    _logger.LogInformation("Lid opened while recording paused. Disabling resume.");
                    _recordingDetails.CurrentRecordingState = RecordingState.RecordingLidOpen;
                    break;
            }

            // Do not update recording details if in no recording in progress, disconnected, or lid open states
        }

        private void _handleLidClosed()
        {
            // A closed lid only matters in RecordingLidOpen; a disconnected recording keeps its
            // state, and ReconnectAsync checks the lid itself when the device returns.
            if (_recordingDetails.CurrentRecordingState == RecordingState.RecordingLidOpen)
            {
                _logger.LogInformation("Lid closed. Re-enabling resume; recording remains paused.");
                // Allow the user to resume, but recording stays paused
                _recordingDetails.CurrentRecordingState = RecordingState.RecordingPaused;
            }
        }

        /// <summary>
        /// The handler returns at once and the started task is not awaited, so errors show up only
        /// in the log and never reach the device that raised the event.
        /// </summary>
        private void _lidStatusChangedEventHandler(object? sender, bool lidOpen)
        {
            Task.Run(async () =>
            {
                await _transitionLock.WaitAsync();
                try
                {
                    // A true value means the lid was opened and false means it was closed.
                    if (lidOpen)
                    {
                        await _handleLidOpenedAsync();
                    }
                    else
                    {
                        _handleLidClosed();
                    }
                } catch (Exception ex)
                {
                    _logger.LogError(ex, "Error occurred while handling a lid status change.");
                } finally
                {
                    _transitionLock.Release();
                }
            });
        }
    }
}
