/*
 * Builds CancelRecordingAction instances from services it receives once in its constructor. Each
 * call to CreateCancelRecordingAction returns a new action, but all of them share the same device,
 * recording details, writer, directory, trace analysis, window manager and logger instances, so
 * every action created works on the same recording state.
 */
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteInfrastructure.Services;
using ControlSuiteInfrastructure.Services.Directories;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.UseCases
{
    public class CancelRecordingActionFactory : ICancelRecordingActionFactory
    {
        private IDevice _device;
        private ITraceAnalysisTaskService _traceAnalysisTaskService;
        private IWriteSamplesService _writeSamplesService;
        private IWorkingDirectoryService _workingDirectoryService;
        private IRecordingDetails _recordingDetails;
        private IWindowManager _windowManager;
        private ILogger<CancelRecordingAction> _logger;

        public CancelRecordingActionFactory(IDevice device, ITraceAnalysisTaskService traceAnalysisTaskService,
            IWriteSamplesService writeSamplesService, IWorkingDirectoryService workingDirectoryService,
            IRecordingDetails recordingDetails,
            IWindowManager windowManager,
            ILogger<CancelRecordingAction> logger)
        {
            _device = device;
            _traceAnalysisTaskService = traceAnalysisTaskService;
            _writeSamplesService = writeSamplesService;
            _workingDirectoryService = workingDirectoryService;
            _recordingDetails = recordingDetails;
            _windowManager = windowManager;
            _logger = logger;
        }
        
        public ICancelRecordingAction CreateCancelRecordingAction()
        {
            // Arguments follow CancelRecordingAction's constructor order, which starts with the
            // working directory service rather than the device; the logger is typed for
            // CancelRecordingAction, not for this factory.
            return new CancelRecordingAction(_workingDirectoryService, _device, _traceAnalysisTaskService,
                _recordingDetails, _writeSamplesService, _windowManager, _logger);
        }
    }
}
