/*
 * Starts a new recording, but only once the device and the recording details meet every
 * precondition. It restarts trace analysis at the device's target sample rate and fills the
 * recording details and the Vcax header from the device settings and firmware version. It then
 * creates a working directory, starts writing samples, sets the output directory, starts the
 * session timer and marks the recording RecordingInProgress. The command runs all of this on a
 * thread-pool thread. If any step throws, the action tries to stop the sample writer if it had
 * started and to reset the state, then rethrows.
 */
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using System.Windows.Input;
using ReactiveUI;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.Services.Recordings;
using ControlSuiteInfrastructure.Services.Directories;
using ControlSuiteDomain.Services.Users;
using Microsoft.Extensions.Logging;
using RpsCommon.Idfs.Vcax.Gen2;
using RpsCommon.Idfs.RecordingDetails;

namespace ControlSuiteApplication.UseCases
{
	public class StartRecordingAction : IStartRecordingAction
	{
		IDevice _device;
		IDeviceStatusService _deviceStatusService;
		IRecordingMetadataService _recordingMetadataService;
		IWorkingDirectoryService _workingDirectoryService;
		IOutputDirectoryService _outputDirectoryService;
		IRecordingDetails _recordingDetails;
		IWriteSamplesService _writeSamplesService;
		ITraceAnalysisTaskService _traceAnalysisTaskService;
		TraceAnalysisState _traceAnalysisState;
		IUserSettingsRepository _userSettingsRepository;
		private ILogger<StartRecordingAction> _logger;
        public ICommand StartRecording { get; }

        /// <summary>
        /// All preconditions must hold: valid details, a known blockade rate, lid closed, and
        /// pressure and voltage reached. Otherwise nothing starts and the state is reset to
        /// NotInRecording.
        /// </summary>
        private async Task _startRecording()
        {
            // The checks short-circuit from left to right, so the null test on
            // _deviceStatusService guards the two property reads after it. A missing status
            // service or a BlockadeRate without a value makes the condition false rather than
            // throwing.
            if (_recordingDetails.IsValid &&
                            _traceAnalysisState.BlockadeRate.HasValue &&
                            !_device.LidOpen &&
                            _deviceStatusService != null &&
                            _deviceStatusService.PressureReached &&
                            _deviceStatusService.VoltageReached)
            {
                // Tracks whether the writer was started, so the catch block stops it only in that
                // case; a failure before that point needs no writer cleanup.
                bool samplesWriterStarted = false;

                try
                {
                    // Marked StartingRecording before any work so the state shows a start is under way.
                    _recordingDetails.CurrentRecordingState = RecordingState.StartingRecording;

                    _logger.LogInformation("Starting new recording...");

                    // Trace analysis is stopped and then started again at the current
                    // TargetSampleRate_Hz, so each recording begins with analysis running at the
                    // device's present rate.
                    await _traceAnalysisTaskService.StopAsync();

                    _traceAnalysisTaskService.Start(_device.DeviceSettings.TargetSampleRate_Hz);

                    _logger.LogInformation("Restarted trace analysis.");

                    // Fresh builders are made for each start and handed to the metadata service,
                    // which fills them from the device settings and the recording details.
                    var vcaxHeaderBuilder = new Gen2VcaxV1HeaderBuilder();
                    var recordingDetailsBuilder = new Gen2RecoringDetailsXmlV1Builder(new Gen2RecordingDetailsFactory());

                    _recordingMetadataService.PopulateRecordingDetails(_device.DeviceSettings, _recordingDetails, recordingDetailsBuilder);
                    _recordingMetadataService.PopulateVcaxHeader(_device.FirmwareVersion, _device.DeviceSettings, _recordingDetails, vcaxHeaderBuilder);

                    // The working directory is created before the writer starts, and its path is
                    // read back from CurrentRecordingWorkingDirectory only for the log.
                    _workingDirectoryService.CreateNewRecordingWorkingDirectory(_recordingDetails, _device.DeviceSettings);

                    var curWd = _workingDirectoryService.CurrentRecordingWorkingDirectory;
                    _logger.LogInformation("Created new recording files in working directory " + curWd.Path);

                    _writeSamplesService.Start();
                    samplesWriterStarted = true;

                    _logger.LogInformation("Started writing incoming samples from current recording into recording files in working directory.");

                    // The output directory is set from OutputDirectoryPath and InvestigationName
                    // in the recording details, and only after writing has begun. A failure here
                    // therefore makes the catch block stop the writer.
                    _outputDirectoryService.InitAndSetCurrentOutputDirectory(_recordingDetails.OutputDirectoryPath, _recordingDetails.InvestigationName);

                    var curOutDir = _outputDirectoryService.CurrentOutputDirectory;
                    _logger.LogInformation("Current output directory set to " + curOutDir.Path);

                    _recordingDetails.CurrentSessionTimer.StartTimer();

                    // The state reaches RecordingInProgress only after every step above has
                    // succeeded, including the timer start.
                    _recordingDetails.CurrentRecordingState = RecordingState.RecordingInProgress;

                    _logger.LogInformation("Recording state set to RecordingInProgress.");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error occurred while starting recording.");

                    try
                    {
                        if (samplesWriterStarted)
                        {
                            await _writeSamplesService.StopAsync();
                        }

                        // The state becomes NotInRecording only if stopping the writer succeeds or was not
                        // needed; if that stop throws, the state stays StartingRecording.
                        _recordingDetails.CurrentRecordingState = RecordingState.NotInRecording;
                    }
                    catch(Exception recoveryEx)
                    {
                        _logger.LogError(recoveryEx, "Error occurred while recovering from the failed recording start.");
                    }

                    // The start failure is rethrown after recovery whether or not recovery itself
                    // succeeded, so the command sees the start error and not any recovery error.
                    throw;
                }

            }
            else
            {
                _recordingDetails.CurrentRecordingState = RecordingState.NotInRecording;
            }
        }

        public StartRecordingAction(
			IDevice device,
			IDeviceStatusService deviceStatusService,
			IRecordingMetadataService recordingMetadataService,
			IOutputDirectoryService outputDirectoryService,
			IWorkingDirectoryService workingDirectoryService,
			IRecordingDetails recordingDetails,
			IWriteSamplesService writeSamplesService,
			ITraceAnalysisTaskService traceAnalysisTaskService,
			TraceAnalysisState traceAnalysisState,
			IUserSettingsRepository userSettingsRepository,
			ILogger<StartRecordingAction> logger)
		{
			_logger = logger;

			_recordingMetadataService = recordingMetadataService;
			_device = device;
			_deviceStatusService = deviceStatusService;
			_outputDirectoryService = outputDirectoryService;
			_workingDirectoryService = workingDirectoryService;
			_recordingDetails = recordingDetails;
			_traceAnalysisTaskService = traceAnalysisTaskService;
			_traceAnalysisState = traceAnalysisState;
			_writeSamplesService = writeSamplesService;
			_userSettingsRepository = userSettingsRepository;

			// Task.Run moves the whole start sequence off the thread executing the command, and
			// exceptions rethrown by _startRecording propagate through both awaits to the
			// ReactiveCommand.
			StartRecording = ReactiveCommand.CreateFromTask( async () =>{
                await Task.Run(_startRecording);
			});
		}
	}
}
