/*
 * Builds the pause and resume actions for a recording from one set of injected services, so both
 * actions work on the same sample writer, trace analysis service and recording details. Each call
 * creates a fresh action with its own command.
 */
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.UseCases
{
    public class PauseResumeButtonActionFactory : IPauseResumeButtonActionFactory
    {
        /// <summary>
        /// Only the resume action takes the device; the pause action is built without it.
        /// </summary>
        IDevice _device;
        IWriteSamplesService _writeSamplesService;
        ITraceAnalysisTaskService _traceAnalysisTaskService;
        IRecordingDetails _recordingDetails;
        ILogger<ResumeRecordingAction> _resumeLogger;
        ILogger<PauseRecordingAction> _pauseLogger;

        public PauseResumeButtonActionFactory(
            IDevice device,
            IWriteSamplesService writeSamplesService,
            ITraceAnalysisTaskService traceAnalysisTaskService,
            IRecordingDetails recordingDetails,
            ILogger<ResumeRecordingAction> resumeLogger,
            ILogger<PauseRecordingAction> pauseLogger)
        {
            _device = device;
            _writeSamplesService = writeSamplesService;
            _traceAnalysisTaskService = traceAnalysisTaskService;
            _recordingDetails = recordingDetails;
            _resumeLogger = resumeLogger;
            _pauseLogger = pauseLogger;
        }

        public IPauseRecordingAction CreatePauseRecordingAction()
        {
            // A new instance is returned on every call, and it holds nothing beyond these shared
            // references and its logger.
            return new PauseRecordingAction(_writeSamplesService, _traceAnalysisTaskService, _recordingDetails, _pauseLogger);
        }

        public IResumeRecordingAction CreateResumeRecordingAction()
        {
            return new ResumeRecordingAction(_device, _writeSamplesService, _traceAnalysisTaskService, _recordingDetails, _resumeLogger);
        }

    }
}
