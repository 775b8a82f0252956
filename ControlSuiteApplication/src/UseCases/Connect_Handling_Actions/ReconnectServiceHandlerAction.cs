using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.UseCases.Connect_Handling_Actions
{
    public class ReconnectServiceHandlerAction : IReconnectServiceHandlerAction
    {
        // Services
        private readonly IWriteSamplesService _writeSamplesService;
        private readonly ITraceAnalysisTaskService _traceAnalysisTaskService;

        // Entities
        private readonly IRecordingDetails _recordingDetails;

        // Transition lock
        private readonly IRecordingTransitionLock _transitionLock;

        // Logging
        private readonly ILogger<ReconnectServiceHandlerAction> _logger;

        // Device
        private readonly IDevice _device;

        public ReconnectServiceHandlerAction(IWriteSamplesService writeSamplesService, ITraceAnalysisTaskService traceAnalysisTaskService, IRecordingDetails recordingDetails, IRecordingTransitionLock transitionLock, ILogger<ReconnectServiceHandlerAction> logger, IDevice device)
        {
            _writeSamplesService = writeSamplesService;
            _traceAnalysisTaskService = traceAnalysisTaskService;
            _recordingDetails = recordingDetails;
            _transitionLock = transitionLock;
            _logger = logger;
            _device = device;
        }

        /// <summary>
        /// Applies only when the state is RecordingDisconnect: it resumes only if the disconnect
        /// happened during active recording and the lid is closed, and otherwise goes to the
        /// lid-open or paused state based on the current lid status.
        /// </summary>
        public async Task ReconnectAsync()
        {
            await _transitionLock.WaitAsync();
            try
            {
                if (_recordingDetails.CurrentRecordingState == RecordingState.RecordingDisconnect)
                {
                    
                    // A lid opened while disconnected keeps the recording paused, as an opening
                    // during the recording does.
                    if (_device.ResumeRecordingOnReconnect && !_device.LidOpen)
                    {
                        _logger.LogInformation("Reconnect detected during active recording. Resuming recording...");

                        // Resume sample writing to app data and trace analysis
                        _writeSamplesService.Resume();
                        _traceAnalysisTaskService.Resume();
                        
                        // Resume the session timer
                        _recordingDetails.CurrentSessionTimer.StartTimer();

                        _recordingDetails.CurrentRecordingState = RecordingState.RecordingInProgress;
                        _logger.LogInformation("Recording state set to RecordingInProgress.");

                    } else if (_device.LidOpen)
                    {
                        _recordingDetails.CurrentRecordingState = RecordingState.RecordingLidOpen;
                        _logger.LogInformation("Recording state set to RecordingLidOpen.");
                    }
                    else
                    {
                        _recordingDetails.CurrentRecordingState = RecordingState.RecordingPaused;
                        _logger.LogInformation("Recording state set to RecordingPaused.");
                    }

                    // Cleared in every branch so that a later disconnect starts from a known
                    // value.
                    _device.ResumeRecordingOnReconnect = false;

                }
            } catch (System.Exception ex)
            {
                _logger.LogError(ex, "Error occurred while reconnecting.");
                throw;
            } finally
            {
                _transitionLock.Release();
            }
        }
    }
}
