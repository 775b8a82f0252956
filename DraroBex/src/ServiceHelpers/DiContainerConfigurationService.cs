/*
 * Builds the dependency injection container: one service collection passes through a chain of
 * ServiceRegister steps, then becomes a provider.
 */
using ControlSuiteInfrastructure.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RpsCommon.Files;

namespace DraroBex.ServiceHelpers;

public class DiContainerConfigurationService : IDiContainerConfigurationService
{
    public ServiceProvider ConfigureDiContainer(IServiceCollection builder, IConfigurationRoot loggingConfig, IRpsFileHandleService fileHandleService)
    {
        ServiceRegister
            .RegisterUseCases(builder)
            .RegisterBackgroundTasks()
            .RegisterViewModels()
            .RegisterApplicationUtilities(loggingConfig)
            .RegisterGlobalDomainObjects()
            .RegisterDomainServices()
            .RegisterInfrastructureServices(fileHandleService);

        // Built last so every registration above is included; services added to builder after this
        // call are not seen by the returned provider.
        return builder.BuildServiceProvider();
    }
}
