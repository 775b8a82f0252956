/*
 * Builds a StartupAction from concrete paths, settings and file-handle services plus a new empty
 * ServiceCollection, together with the caller's DI configuration service, logging configuration
 * and window manager. These objects are created by hand because they are needed before any
 * container exists.
 */
using ControlSuiteInfrastructure.Services.Repositories;
using ControlSuiteInfrastructure.Services.Directories;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RpsCommon.Files;
using ControlSuiteInfrastructure.Services;

namespace ControlSuiteApplication.UseCases.StartupRoutine
{
    public static class StartupActionFactory
    {
        public static IStartupAction CreateStartupAction(IDiContainerConfigurationService diConfigService, IConfigurationRoot loggingConfig, 
            IWindowManager windowManager)
        {
            // Services
            ControlSuitePathsService controlSuitePathsService = new();
            // The settings factory and repository share one paths service, so both use the same
            // user settings path that StartupAction deletes when loading fails.
            UserSettingsFactory userSettingsFactory = new(controlSuitePathsService);
            UserSettingsRepository userSettingsRepository = new(controlSuitePathsService);
            RpsFileHandleService fileHandleService = new();

            // DI Container builder
            ServiceCollection serviceCollection = new ServiceCollection();

            // Create the StartupAction instance
            var startupAction = new StartupAction(controlSuitePathsService, userSettingsFactory, userSettingsRepository, diConfigService, serviceCollection, loggingConfig, windowManager, fileHandleService);

            // Return the initialized StartupAction
            return startupAction;
        }
    }
}
