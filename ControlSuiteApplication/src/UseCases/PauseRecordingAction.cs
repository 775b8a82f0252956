/*
 * Pauses an active recording in a fixed order: sample writing is paused first, then trace
 * analysis, then the session timer, and only after all three is the shared recording state set to
 * RecordingPaused. The work is exposed as a ReactiveUI command, and any failure is logged and
 * rethrown. Because the state is written last, a failure in an earlier step leaves it at its
 * previous value.
 */
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities.Recordings;
using System.Windows.Input;
using ReactiveUI;
using ControlSuiteDomain.Enums;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.UseCases
{
	public class PauseRecordingAction : IPauseRecordingAction
	{
		IWriteSamplesService _writeSamplesService;
		ITraceAnalysisTaskService _traceAnalysisTaskService;

		IRecordingDetails _recordingDetails;
		private readonly ILogger<PauseRecordingAction> _logger;

        public ICommand PauseRecordingCommand { get; }

        public PauseRecordingAction(
			IWriteSamplesService writeSamplesService,
			ITraceAnalysisTaskService traceAnalysisTaskService,
			IRecordingDetails recordingDetails,
            ILogger<PauseRecordingAction> logger)
		{
			_logger = logger;

            _writeSamplesService = writeSamplesService;
			_recordingDetails = recordingDetails;
			_traceAnalysisTaskService = traceAnalysisTaskService;

			// CreateFromTask runs PauseRecordingAsync each time the command executes, and an
			// exception rethrown by it reaches the command, which reports it through its
			// ThrownExceptions observable.
			PauseRecordingCommand = ReactiveCommand.CreateFromTask(PauseRecordingAsync);
		}

		async Task PauseRecordingAsync()
		{
			try
			{
				_logger.LogInformation("Pausing current recording...");

				await _writeSamplesService.PauseAsync();

				_logger.LogInformation("Stopped writing samples from current recording.");

				await _traceAnalysisTaskService.PauseAsync();

				_logger.LogInformation("Trace Analysis paused.");

				_recordingDetails.CurrentSessionTimer.PauseTimer();
				_recordingDetails.CurrentRecordingState = RecordingState.RecordingPaused;

				_logger.LogInformation("Recording state set to RecordingPaused.");
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error occurred while pausing recording.");
				throw;
			}
		}

	}
}
