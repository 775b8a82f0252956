/*
 * Resumes a paused recording by restarting sample writing, then trace analysis, then the session
 * timer, and finally setting the shared state to RecordingInProgress. Because the state is written
 * last, a failure in any earlier step leaves it at its previous value. The error is logged and
 * rethrown to the command.
 */
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using System.Windows.Input;
using ReactiveUI;
using ControlSuiteDomain.Enums;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.UseCases
{
	public class ResumeRecordingAction : IResumeRecordingAction
	{
		IDevice _device;
		IWriteSamplesService _writeSamplesService;
		ITraceAnalysisTaskService _traceAnalysisTaskService;

		IRecordingDetails _recordingDetails;
		private readonly ILogger<ResumeRecordingAction> _logger;

        public ICommand ResumeRecordingCommand { get; }

        public ResumeRecordingAction(
			IDevice device,
			IWriteSamplesService writeSamplesService,
			ITraceAnalysisTaskService traceAnalysisTaskService,
			IRecordingDetails recordingDetails,
            ILogger<ResumeRecordingAction> logger)
		{
			_logger = logger;

			_device = device;
			_traceAnalysisTaskService = traceAnalysisTaskService;
			_writeSamplesService = writeSamplesService;
			_recordingDetails = recordingDetails;

			ResumeRecordingCommand = ReactiveCommand.CreateFromTask(ResumeRecordingAsync);
		}

		async Task ResumeRecordingAsync()
		{
			// Resume and StartTimer are synchronous calls, so Task.Run moves the whole sequence
			// onto a thread-pool thread and keeps the thread that executes the command free. An
			// exception thrown inside faults the returned task and propagates through this await.
			await Task.Run(() =>
			{
                try
                {
                    _logger.LogInformation("Resuming current recording...");

                    _writeSamplesService.Resume();

                    _logger.LogInformation("Started writing incoming samples from current recording.");

                    _traceAnalysisTaskService.Resume();

                    _logger.LogInformation("Trace Analysis started.");

                    _recordingDetails.CurrentSessionTimer.StartTimer();

                    _recordingDetails.CurrentRecordingState = RecordingState.RecordingInProgress;

                    _logger.LogInformation("Recording state set to RecordingInProgress.");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error occurred while resuming recording.");
                    throw;
                }
            });
		}

	}
}
