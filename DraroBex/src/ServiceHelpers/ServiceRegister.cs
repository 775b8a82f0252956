/*
 * Builds the application's dependency-injection setup as extension methods on IServiceCollection,
 * each adding one group of registrations: use-case actions, a background task, view models,
 * logging and utilities, shared domain objects, domain services and infrastructure. Every type
 * registered with AddSingleton becomes one shared instance for the provider's lifetime. The
 * container creates these instances on first resolution, except the file handle service, which the
 * caller passes in already built. Only two methods take input: the configuration used for logging
 * and that file handle service.
 */
using ControlSuiteApplication.DomainEventHandlers;
using ControlSuiteApplication.Services;
using ControlSuiteApplication.UseCases;
using ControlSuiteApplication.UseCases.Connect_Device;
using ControlSuiteApplication.UseCases.Connect_Handling_Actions;
using ControlSuiteApplication.UseCases.Lid_Handling_Actions;
using ControlSuiteApplication.UseCases.Update_Firmware;
using ControlSuiteApplication.ViewModels;
using ControlSuiteApplication.ViewModels.BlockadeCountPlot;
using ControlSuiteApplication.ViewModels.BlockadeFWMPlot;
using ControlSuiteApplication.ViewModels.BlockadeMagnitudePlot;
using ControlSuiteApplication.ViewModels.Blockades;
using ControlSuiteApplication.ViewModels.DialogWindows;
using ControlSuiteApplication.ViewModels.PauseResumeButtonStates;
using ControlSuiteApplication.ViewModels.RecordingDetails;
using ControlSuiteApplication.ViewModels.UserControls;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Services;
using ControlSuiteDomain.Services.Events;
using ControlSuiteDomain.Services.Recordings;
using ControlSuiteDomain.Services.Users;
using ControlSuiteInfrastructure.Services;
using ControlSuiteInfrastructure.Services.Directories;
using ControlSuiteInfrastructure.Services.DeviceComms;
using ControlSuiteInfrastructure.Services.FirmwareUpdates;
using ControlSuiteInfrastructure.Services.Repositories;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using RpsCommon.Files;
using RpsCommon.Idfs.Archive.ArchiveManager;
using RpsCommon.Idfs.FSManagement;
using RpsCommon.Idfs.RecordingDetails;
using RpsCommon.Idfs.Vcax;
using RpsCommon.Idfs.Vcax.Exoid;
using RpsCommon.Idfs.Vcax.Gen2;
using RpsCommon.Idfs.Vcax.Gen2.RecordingProperties;
using RpsCommon.Idfs.Vcax.VcaxHeaderFormat;
using System.IO.Abstractions;

namespace DraroBex.ServiceHelpers
{
    /// <summary>
    /// Calling any of these methods twice adds every registration again. The container then returns
    /// the last registration when a single service is requested, and all of them when an
    /// IEnumerable of that service is requested.
    /// </summary>
    public static class ServiceRegister
    {
        /// <summary>
        /// Maps the action, factory, lid-status, connection and transition-lock interfaces to their
        /// classes. Because the lock is a singleton, every consumer of IRecordingTransitionLock
        /// shares one lock object.
        /// </summary>
        public static IServiceCollection RegisterUseCases(this IServiceCollection serviceCollection)
        {
            // These extension methods only add registrations and return the same collection so
            // calls can be chained; nothing is built until the service provider is created, so the
            // order of the Register calls does not matter for resolution.
            serviceCollection
                .AddSingleton<IStartStopButtonActionFactory, StartStopButtonActionFactory>()
                .AddSingleton<ICancelRecordingActionFactory, CancelRecordingActionFactory>()
                .AddSingleton<IUpdateFirmwareActionFactory, UpdateFirmwareActionFactory>()
                .AddSingleton<IPauseRecordingAction, PauseRecordingAction>()
                .AddSingleton<IResumeRecordingAction, ResumeRecordingAction>()
                .AddSingleton<IReconnectServiceHandlerAction, ReconnectServiceHandlerAction>()
                .AddSingleton<IDisconnectServiceHandlerAction, DisconnectServiceHandlerAction>()
                .AddSingleton<IUpdateDeviceSettingsActionFactory, UpdateDeviceSettingsActionFactory>()
                .AddSingleton<ILidStatusService, LidStatusService>()
                .AddSingleton<IConnectionService, ConnectionService>()
                .AddSingleton<IRecordingTransitionLock, RecordingTransitionLock>()
                ;
            // Every type here is a singleton, so each action, factory, lid-status and connection
            // service is one shared instance for the whole process, and any state it keeps is seen
            // by every consumer.
            return serviceCollection;
        }

        /// <summary>
        /// Only the trace analysis task service is registered here. As a singleton it is built on
        /// the first request for ITraceAnalysisTaskService, not when the provider is created, and
        /// nothing in this method starts it.
        /// </summary>
        public static IServiceCollection RegisterBackgroundTasks(this IServiceCollection serviceCollection)
        {
            serviceCollection
                .AddSingleton<ITraceAnalysisTaskService, TraceAnalysisTaskService>()
                ;

            return serviceCollection;
        }

        /// <summary>
        /// All view models are singletons, so every window or control resolving one of these
        /// interfaces binds to the same instance and sees the same state.
        /// </summary>
        public static IServiceCollection RegisterViewModels(this IServiceCollection serviceCollection)
        {
            // MainWindowViewModel is registered under its own class with no interface, so it can
            // only be resolved by asking for MainWindowViewModel itself. The blank lines inside
            // the chain are layout only: the trace tracking and zoom managers are ordinary
            // singleton registrations like the rest.
            serviceCollection
                .AddSingleton<IRecordingDetailsTextBoxViewModelFactory, RecordingDetailsTextBoxViewModelFactory>()
                .AddSingleton<IRecordingDetailsComboBoxViewModelFactory, RecordingDetailsComboBoxViewModelFactory>()
                .AddSingleton<IRecordingDetailsViewModel, RecordingDetailsViewModel>()
                .AddSingleton<IRecordingDetailsDirectoryBoxViewModel, RecordingDetailsDirectoryBoxViewModel>()
                .AddSingleton<IDeviceStatusViewModelFactory, DeviceStatusViewModelFactory>()
                .AddSingleton<IButtonViewModelFactory, ButtonViewModelFactory>()
                .AddSingleton<IDeviceControlViewModelFactory, DeviceControlViewModelFactory>()
                .AddSingleton<IDialogWindowViewModelFactory, DialogWindowViewModelFactory>()
                .AddSingleton<IUserControlViewModelFactory, UserControlViewModelFactory>()
                .AddSingleton<ILiveDevicePropertyViewModelFactory, LiveDevicePropertyViewModelFactory>()
                .AddSingleton<IStateFactory, StateFactory>()

                .AddSingleton<ITraceTrackingManager, TraceTrackingManager>()

                .AddSingleton<ITraceAxisZoomManager, TraceAxisZoomManager>()

                .AddSingleton<ITopBannerViewModel, TopBannerViewModel>()
                .AddSingleton<ITracePlotViewModel, TracePlotViewModel>()
                .AddSingleton<IBlockadeCountPlotViewModel, BlockadeCountPlotViewModel>()
                .AddSingleton<IBlockadeFwhmHistogramViewModel, BlockadeFwhmHistogramViewModel>()
                .AddSingleton<IBlockadeMagnitudePlotViewModel, BlockadeMagnitudePlotViewModel>()
                .AddSingleton<IBlockadeDetailsViewModel, BlockadeDetailsViewModel>()
                .AddSingleton<IBlockadeRateWarningViewModel, BlockadeRateWarningViewModel>()
                .AddSingleton<IDeviceControlsViewModel, DeviceControlsViewModel>()
                .AddSingleton<ILiveDisplayViewModel, LiveDisplayViewModel>()
                .AddSingleton<IRecordingTypeSliderViewModel, RecordingTypeSliderViewModel>()
                .AddSingleton<MainWindowViewModel>()
            ;

            return serviceCollection;
        }

        /// <summary>
        /// The config root is passed in because NLog reads its targets and rules from it.
        /// </summary>
        public static IServiceCollection RegisterApplicationUtilities(this IServiceCollection serviceCollection, IConfigurationRoot config)
        {
            // AddLogging runs its callback immediately while registering, so config must already
            // be loaded when this method is called. ClearProviders removes only the providers
            // added before it, so a provider registered after this method would still receive
            // messages.
            serviceCollection
                .AddSingleton<IPlotSynchronisationService, PlotSynchronisationService>()
                .AddSingleton<MaxRecordingDurationElapsedEventHandler>()
                .AddSingleton<IDeviceStatusService, DeviceStatusService>()
                .AddLogging(loggingBuilder =>
                {
                    // Clearing providers first removes any logging provider added earlier, so NLog
                    // is the only sink.
                    loggingBuilder.ClearProviders();
                    // Trace is the lowest level, so every message reaches NLog and the NLog rules
                    // alone decide what is written.
                    loggingBuilder.SetMinimumLevel(LogLevel.Trace);
                    // AddNLog adds NLog as a logger provider, so ILogger<T> instances resolved
                    // from this container write through NLog.
                    loggingBuilder.AddNLog(config);
                });
            return serviceCollection;
        }

        /// <summary>
        /// Device, recording details and settings are held as single instances so all services and
        /// view models read and change the same device and recording state.
        /// </summary>
        public static IServiceCollection RegisterGlobalDomainObjects(this IServiceCollection services)
        {
            // DeviceSettings, StagedDeviceSettings and TraceAnalysisState are registered under
            // their concrete classes, so consumers must request those classes directly.
            // DeviceSettings and StagedDeviceSettings are separate singletons, giving two distinct
            // objects rather than one.
            services
                .AddSingleton<IDevice, Device>()
                .AddSingleton<IRecordingDetails, RecordingDetails>()
                .AddSingleton<IRecordingDetailsValidityChecker, RecordingDetailsValidityChecker>()
                .AddSingleton<DeviceSettings>()
                .AddSingleton<StagedDeviceSettings>()
                .AddSingleton<TraceAnalysisState>();
            return services;
        }

        public static IServiceCollection RegisterDomainServices(this IServiceCollection services)
        {
            // Both domain services are singletons, so every component that publishes domain events
            // goes through the same DomainEventPublisher instance.
            services
                .AddSingleton<IRecordingMetadataService, RecordingMetadataService>()
                .AddSingleton<IDomainEventPublisher, DomainEventPublisher>();
            return services;
        }

        /// <summary>
        /// The file handle service is built by the caller and passed in, because it is registered
        /// as an existing instance rather than constructed by the container.
        /// </summary>
        public static IServiceCollection RegisterInfrastructureServices(this IServiceCollection services, IRpsFileHandleService fileHandleService)
        {
            // Indentation inside this chain is layout only, and every call adds to the same
            // collection. IVcaxFileHeaderService is registered with two different header type
            // arguments; each closed generic is its own service type, so both registrations stand
            // side by side and neither replaces the other. The final
            // AddSingleton(fileHandleService) infers IRpsFileHandleService from the parameter's
            // type, so the instance is resolved under that interface. Because the container did
            // not create it, disposing the provider does not dispose it.
            services
                .AddSingleton<IAdcToSampleConverter, AdcToSampleConverter>()
                .AddSingleton<IPacketDeserializer, PacketDeserializer>()
                .AddSingleton<IStm32ProgrammerServiceManager, Stm32ProgrammerServiceManager>()
                .AddSingleton<IGen2VcaxCreatorFactory, Gen2VcaxV1Factory>()
                .AddSingleton<IRecordingDetailsCreatorFactory, Gen2RecordingDetailsFactory>()
                .AddSingleton<IVcaxHeaderBuilder, Gen2VcaxV1HeaderBuilder>()
                .AddSingleton<IVcaxFileHeaderService<Gen2VcaxHeaderFormat.Gen2VcaxV1Header>, VcaxFileHeaderService<Gen2VcaxHeaderFormat.Gen2VcaxV1Header>>()
                .AddSingleton<IArchiveFileManager, IdfsArchiveFileManager>()
                .AddSingleton<IFileSystem, FileSystem>()
                .AddSingleton<IControlSuitePathsService, ControlSuitePathsService>()
                .AddSingleton<IPacketRouterFactory, WindowsPacketRouterFactory>()
                .AddSingleton<IWriteSamplesService, WriteSamplesService>()
                    .AddSingleton<RpsCommonDomain.TraceAnalysis.TraceAnalysisServiceFactory>()
                    .AddSingleton<IArchiveFileFactory, ArchiveFileFactory>()
                    .AddSingleton<ICommandPacketFactory, CommandPacketFactory>()
                    .AddSingleton<IVcaxFileFactory, VcaxFileFactory>()
                        .AddSingleton<IExoidVcaxCreatorFactory, ExoidVcaxFactory>()
                        .AddSingleton<IVcaxFileHeaderService<VcaxHeaderFormat.ExoidSettings>, VcaxFileHeaderService<VcaxHeaderFormat.ExoidSettings>>()
                    .AddSingleton<IUserSettingsRepository, UserSettingsRepository>()
                        .AddSingleton<IWorkingDirectoryService, WorkingDirectoryService>()
                    .AddSingleton<IOutputDirectoryService, OutputDirectoryService>()
                .AddSingleton<IRecordingFileService ,RecordingFileService>()
                .AddSingleton<IPCSInfo, PCSInfo>()
                .AddSingleton<ITraceAnalysisSessionTimer, TraceAnalysisSessionTimer>()
                .AddSingleton(fileHandleService)
                ;
            return services;
        }
    }
}
