/*
 * Runs the startup sequence and returns the built DI container. It first makes sure a readable
 * user settings file exists, creating a default one when the file is missing or fails to load. It
 * then registers the window manager and builds the container through the configuration service.
 * From the container it seeds the staged device settings from the user settings, resolves the main
 * view model and the lid status service (whose constructor subscribes to lid events), starts the
 * device connection and trace analysis, and tries to move a recording left from a previous session
 * into a recovered-recordings folder. Splash-screen messages mark each phase.
 */
using ControlSuiteApplication.DomainEventHandlers;
using ControlSuiteApplication.Services;
using ControlSuiteApplication.UseCases.Connect_Device;
using ControlSuiteApplication.UseCases.Lid_Handling_Actions;
using ControlSuiteApplication.ViewModels;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Users;
using ControlSuiteDomain.Services.Users;
using ControlSuiteInfrastructure.Services;
using ControlSuiteInfrastructure.Services.Directories;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using RpsCommon.Files;
using System.IO;

namespace ControlSuiteApplication.UseCases.StartupRoutine
{
    public class StartupAction : IStartupAction
    {
        // Services
        private IControlSuitePathsService _controlSuitePathService;
        private IUserSettingsFactory _userSettingsFactory;
        private IUserSettingsRepository _userSettingsRepository;
        private IDiContainerConfigurationService _diContainerConfigurationService;
        /// <summary>
        /// This collection is turned into the provider in RunStartupRoutineAsync; registrations
        /// added after that are not seen by the returned container.
        /// </summary>
        private IServiceCollection _diContainerBuilder;
        private IConfigurationRoot _loggingConfig;
        private IWindowManager _windowManager;
        private IRpsFileHandleService _fileHandleService;

        public StartupAction(IControlSuitePathsService controlSuitePathService, IUserSettingsFactory userSettingsFactory, IUserSettingsRepository userSettingsRepository, IDiContainerConfigurationService diContainerConfigurationService, IServiceCollection serviceCollection, IConfigurationRoot loggingConfig, IWindowManager windowManager, IRpsFileHandleService fileHandleService)
        {
            _windowManager = windowManager;
            _controlSuitePathService = controlSuitePathService;
            _userSettingsFactory = userSettingsFactory;
            _userSettingsRepository = userSettingsRepository;
            _diContainerConfigurationService = diContainerConfigurationService;
            _diContainerBuilder = serviceCollection;
            _loggingConfig = loggingConfig;
            _fileHandleService = fileHandleService;
        }

        /// <summary>
        /// Logging goes through the NLog logger passed in, because no container-provided ILogger
        /// exists until the container is built below.
        /// </summary>
        public async Task<ServiceProvider> RunStartupRoutineAsync(Logger nlogLogger)
        {
            nlogLogger.Log(LogLevel.Info, $"Checking if user settings file exists at {_controlSuitePathService.GetUserSettingsPath()}...");
            _windowManager.SetSplashScreenMessage("Loading user settings...");

            // A missing file is created first so that the load below always has a file to read.
            if (!_userSettingsRepository.UserSettingsExists)
            {
                nlogLogger.Log(LogLevel.Info, $"No user settings file found at {_controlSuitePathService.GetUserSettingsPath()}. Creating default user settings file...");
                await _userSettingsFactory.CreateDefaultUserSettingsAsync();
                nlogLogger.Log(LogLevel.Info, "Default user settings file created.");
            }

            try
            {
                // This load only checks that the file parses; its result is discarded and the
                // settings are read again after the try. On failure the file is replaced with
                // defaults, so the user's earlier values are lost.
                var settings = await _userSettingsRepository.GetUserSettingsAsync();
                nlogLogger.Log(LogLevel.Info, "User settings loaded.");
            } catch (System.Exception _)
            {
                nlogLogger.Log(LogLevel.Warn, "Error occurred while loading config file. Deleting corrupted version and generating default.");

                // This is the same path that was checked above, so the default created next takes
                // the place of the unreadable file.
                File.Delete(_controlSuitePathService.GetUserSettingsPath());

                await _userSettingsFactory.CreateDefaultUserSettingsAsync();
                nlogLogger.Log(LogLevel.Info, "Default user settings file created.");
            }

            // Load user settings to retrieve working and output directory
            UserSettings userSettings = await _userSettingsRepository.GetUserSettingsAsync();

            // Only the container and device steps are inside this try; a failure in the settings
            // steps above propagates without this log line.
            try
            {
                // Configure DI container; the window manager the app holds is the one the container
                // gives out, so the splash and the main window it manages are seen by every caller.
                _windowManager.SetSplashScreenMessage("Starting services...");
                // The window manager is added before ConfigureDiContainer builds the provider,
                // because a built provider does not pick up later registrations.
                _diContainerBuilder.AddSingleton(_windowManager);
                ServiceProvider diContainer = _diContainerConfigurationService.ConfigureDiContainer(_diContainerBuilder, _loggingConfig, _fileHandleService);

                // Init initial device state
                StagedDeviceSettings stagedValues = diContainer.GetRequiredService<StagedDeviceSettings>();
                // Pressure always starts at 0, while voltage and sample rate come from the stored
                // user targets.
                stagedValues.Pressure.Value = 0;
                stagedValues.Voltage.Value = userSettings.TargetVoltage_mV;
                stagedValues.SampleRate.Value = (int)userSettings.TargetSampleRate_Hz;

                // Instantiate main window view model
                var vm = diContainer.GetRequiredService<MainWindowViewModel>();

                // Instantiate domain event handlers
                var _ = diContainer.GetRequiredService<ILidStatusService>();

                // Connect device
                _windowManager.SetSplashScreenMessage("Connecting to the instrument...");
                // The call is not awaited, so the rest of startup goes on without waiting for the
                // connection to finish.
                diContainer.GetRequiredService<IConnectionService>().ConnectDeviceAsync();

                // Trace analysis starts at the user's target rate whether or not the device has
                // connected yet; StopRecordingAction later restarts it using the device's rate.
                diContainer.GetRequiredService<ITraceAnalysisTaskService>().Start(userSettings.TargetSampleRate_Hz);

                // Register domain event handlers with domain events occuring during recording
                var maxRecordingDurationElapsedEventHandler = diContainer.GetRequiredService<MaxRecordingDurationElapsedEventHandler>();

                nlogLogger.Log(LogLevel.Info, $"Startup routine complete.");

                // RECORDING RECOVERY EFFORT
                // Retrieve current recording files in the working directory and rename and move to output directory
                var workingDir = diContainer.GetRequiredService<IWorkingDirectoryService>();
                // The recovered-recordings directory is created on every startup, before it is
                // known whether anything needs recovering.
                var recoveredDir = diContainer.GetRequiredService<IOutputDirectoryService>()
                    .CreateRecoveredRecordingsDirectory(userSettings.CurrentOutputDirectoryPath);

                // The recovery window is shown only when a previous recording was actually moved;
                // otherwise startup goes on without notice.
                if (workingDir.TryRecoverPreviousRecording(recoveredDir))
                {
                    nlogLogger.Log(LogLevel.Info, $"Recovered recording file from previous session and saved to {recoveredDir.Path}");
                    _windowManager.OpenRecordingRecoveredWindow(recoveredDir.Path);
                    nlogLogger.Log(LogLevel.Info, $"Disposed last session's working directory");
                }

                return diContainer;
            } catch (System.Exception ex)
            {
                // Only the message is logged here; the rethrow hands the full exception to the
                // caller.
                nlogLogger.Log(LogLevel.Error, $"An error occurred during startup: {ex.Message}");
                throw;
            }
        }
    }
}
