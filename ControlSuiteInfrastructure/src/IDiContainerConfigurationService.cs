/*
 * Fills the given service collection and returns the built provider, using the logging
 * configuration and file handle service.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RpsCommon.Files;

namespace ControlSuiteInfrastructure.Services;

public interface IDiContainerConfigurationService
{
    ServiceProvider ConfigureDiContainer(IServiceCollection builder, IConfigurationRoot loggingConfig, IRpsFileHandleService fileHandleService);
}
