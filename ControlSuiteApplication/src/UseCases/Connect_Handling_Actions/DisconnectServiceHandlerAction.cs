/*
 * Moves the recording state to RecordingDisconnect when the instrument connection drops. It does
 * this under the injected transition lock, which the reconnect, lid and stop actions in this
 * document also take. An in-progress recording has its sample writing, trace analysis and session
 * timer paused, and the device is flagged to resume on reconnect. A paused or lid-open recording
 * only has that flag cleared. Any other state is left as it was.
 */
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.UseCases.Connect_Handling_Actions
{
    public class DisconnectServiceHandlerAction : IDisconnectServiceHandlerAction
    {
        // Services
        private IWriteSamplesService _writeSamplesService;
        /// <summary>
        /// Trace analysis is paused here, not stopped, so it can be resumed on reconnect.
        /// </summary>
        private ITraceAnalysisTaskService _traceAnalysisTaskService;

        // Entities
        private IRecordingDetails _recordingDetails;
        
        // Transition lock
        private readonly IRecordingTransitionLock _transitionLock;

        // Logging
        private readonly ILogger<DisconnectServiceHandlerAction> _logger;

        // Device
        private readonly IDevice _device;

        public DisconnectServiceHandlerAction(IWriteSamplesService writeSamplesService, ITraceAnalysisTaskService traceAnalysisTaskService, IRecordingDetails recordingDetails, IRecordingTransitionLock transitionLock, ILogger<DisconnectServiceHandlerAction> logger, IDevice device)
        {
            _logger = logger;
            _writeSamplesService = writeSamplesService;
            _traceAnalysisTaskService = traceAnalysisTaskService;
            _recordingDetails = recordingDetails;
            _transitionLock = transitionLock;
            _device = device;
        }

        public async Task HandleDisconnect()
        {
            // The lock is held across the awaited pauses so a lid change or a stop cannot slip in
            // between pausing the services and writing the new state.
            await _transitionLock.WaitAsync();
            try
            {
                // Only these three states react; NotInRecording, Saving or an existing
                // RecordingDisconnect fall through unchanged.
                if (_recordingDetails.CurrentRecordingState == RecordingState.RecordingInProgress)
                {
                    // Stop session timer without resetting
                    _logger.LogInformation("Pausing current recording...");

                    // Stop Read and Trace tasks without saving the session.
                    await _writeSamplesService.PauseAsync();
                    _logger.LogInformation("Stopped writing samples from current recording.");

                    await _traceAnalysisTaskService.PauseAsync();
                    _logger.LogInformation("Trace Analysis paused.");

                    // ReconnectAsync reads this flag, so only a disconnect that interrupted active
                    // capture leads to an automatic resume.
                    _device.ResumeRecordingOnReconnect = true;
                    // Pause the session timer
                    // NOTE: should NOT stop and reset, and should NOT count as a pause
                    _recordingDetails.CurrentSessionTimer.PauseTimer();

                    _recordingDetails.CurrentRecordingState = RecordingState.RecordingDisconnect;

                } else if (_recordingDetails.CurrentRecordingState == RecordingState.RecordingPaused || _recordingDetails.CurrentRecordingState == RecordingState.RecordingLidOpen)
                {
                    // A paused or lid-open recording was not capturing, so a reconnect must leave
                    // it paused rather than resume it.
                    _device.ResumeRecordingOnReconnect = false;
                    _recordingDetails.CurrentRecordingState = RecordingState.RecordingDisconnect;
                }

                _logger.LogInformation("Recording state set to RecordingDisconnect.");
            } catch (System.Exception ex)
            {
                _logger.LogError(ex, "Error occurred while handling a disconnect during recording.");
                // The exception is rethrown after logging, and the finally block still releases
                // the lock so later transitions are not blocked.
                throw;
            } finally
            {
                _transitionLock.Release();
            }
        }
    }
}
