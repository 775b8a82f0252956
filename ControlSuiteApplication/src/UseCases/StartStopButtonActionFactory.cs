/*
 * Holds the services shared by the start and stop recording actions and builds a new action on
 * each call. Both actions receive the same recording details, sample writer, trace analysis
 * service, device and directory services, so they act on the same recording state. The stop action
 * also receives the recording transition lock, which the start action does not take.
 */
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Services.Recordings;
using ControlSuiteInfrastructure.Services.Directories;
using ControlSuiteDomain.Services.Users;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.UseCases
{
public class StartStopButtonActionFactory : IStartStopButtonActionFactory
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
	DeviceSettings _deviceSettings;
	private ILogger<StartRecordingAction> _startRecordingLogger;
	private ILogger<StopRecordingAction> _stopRecordingLogger;
	private IUserSettingsRepository _userSettingsRepository;
	private IRecordingTransitionLock _recordingTransitionLock;

	public StartStopButtonActionFactory(
		IDevice device,
		IDeviceStatusService deviceStatusService,
		IRecordingMetadataService recordingMetadataService,
		IWorkingDirectoryService workingDirectoryService,
		IOutputDirectoryService outputDirectoryService,
		IRecordingDetails recordingDetails,
		DeviceSettings deviceSettings,
		IWriteSamplesService writeSamplesService,
		ITraceAnalysisTaskService traceAnalysisTaskService,
		TraceAnalysisState traceAnalysisState,
		ILogger<StartRecordingAction> startRecordingLogger,
		ILogger<StopRecordingAction> stopRecordingLogger,
		IUserSettingsRepository userSettingsRepository,
		IRecordingTransitionLock recordingTransitionLock)
	{
		_deviceStatusService = deviceStatusService;
		_workingDirectoryService = workingDirectoryService;
		_outputDirectoryService = outputDirectoryService;
		_traceAnalysisState = traceAnalysisState;
		_startRecordingLogger = startRecordingLogger;
		_stopRecordingLogger = stopRecordingLogger;
		_userSettingsRepository = userSettingsRepository;
		_recordingTransitionLock = recordingTransitionLock;

		_device = device;
		_recordingMetadataService = recordingMetadataService;
		_recordingDetails = recordingDetails;
		_writeSamplesService = writeSamplesService;
		_traceAnalysisTaskService = traceAnalysisTaskService;
		_deviceSettings = deviceSettings;
	}


	public IStartRecordingAction CreateStartRecordingAction()
	{
		// The argument order must match StartRecordingAction's constructor. That constructor takes
		// the output directory service before the working directory service, which is the reverse
		// of this factory's own constructor.
		return new StartRecordingAction(
			_device,
			_deviceStatusService,
			_recordingMetadataService,
			_outputDirectoryService,
			_workingDirectoryService,
			_recordingDetails,
			_writeSamplesService,
			_traceAnalysisTaskService,
			_traceAnalysisState,
			_userSettingsRepository,
			_startRecordingLogger
		);
	}

	public IStopRecordingAction CreateStopRecordingAction()
	{
		// The stop action gets the directory services, the device, the recording details, the
		// writer, trace analysis and the transition lock. It does not get the device status
		// service, the metadata service, the trace analysis state or the user settings repository.
		return new StopRecordingAction(
			_outputDirectoryService,
			_workingDirectoryService,
			_device,
			_recordingDetails,
            _writeSamplesService,
			_traceAnalysisTaskService,
			_recordingTransitionLock,
			_stopRecordingLogger
		);
	}
}
}
