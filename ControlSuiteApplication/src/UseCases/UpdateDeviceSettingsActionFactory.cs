/*
 * Builds UpdateDeviceSettingsAction instances from the injected device, trace analysis service,
 * user settings repository, logger and staged settings. Each call returns a new action with its
 * own command, but all of them share one StagedDeviceSettings instance, so a pressure zeroed
 * through one action is visible to the others.
 */
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Services.Users;
using Microsoft.Extensions.Logging;

namespace ControlSuiteApplication.UseCases
{

public class UpdateDeviceSettingsActionFactory : IUpdateDeviceSettingsActionFactory
{
	private IDevice _device;
	private ITraceAnalysisTaskService _traceAnalysisTaskService;
	private IUserSettingsRepository _userSettingsRepository;
	private ILogger<UpdateDeviceSettingsAction> _logger;
	private StagedDeviceSettings _stagedDeviceSettings;

	public UpdateDeviceSettingsActionFactory(
		IDevice device,
		ITraceAnalysisTaskService traceAnalysisTaskService,
		IUserSettingsRepository userSettingsRepository,
		ILogger<UpdateDeviceSettingsAction> logger, StagedDeviceSettings staged)
	{
		_device = device;
		_traceAnalysisTaskService = traceAnalysisTaskService;
		_userSettingsRepository = userSettingsRepository;
		_logger = logger;
        _stagedDeviceSettings = staged;
	}

	public IUpdateDeviceSettingsAction CreateUpdateDeviceSettingsAction()
	{
		// The staged settings go last, matching the order of the action's constructor.
		return new UpdateDeviceSettingsAction(
			_device,
			_traceAnalysisTaskService,
			_userSettingsRepository,
			_logger, _stagedDeviceSettings);
	}
}
}
