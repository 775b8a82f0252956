using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using ControlSuiteApplication.UseCases.StartupRoutine;
using ControlSuiteInfrastructure.Services;
using DraroBex.ServiceHelpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using NLog.Extensions.Logging;

namespace DraroBex;

public partial class App : Application
{
    /// <summary>
    /// The container built by the startup routine; the app owns it and disposes it on exit.
    /// </summary>
    private ServiceProvider? _diContainer;

    public override void Initialize()
    {
        // The resources must be loaded before the first Icon is built, because Icon reads its
        // default Fill from them once.
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Closing the splash must not end the app before the main window exists.
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            desktop.Exit += (_, _) =>
            {
                _diContainer?.Dispose();
                LogManager.Shutdown();
            };

            IConfigurationRoot config = LoadConfiguration();
            Logger logger = LogManager.GetCurrentClassLogger();
            var windowManager = new WindowManager();
            windowManager.OpenSplashScreen();
            _ = _startAsync(desktop, config, logger, windowManager);
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Reads the settings file shipped next to the program and hands its NLog section to NLog.
    /// </summary>
    public static IConfigurationRoot LoadConfiguration()
    {
        IConfigurationRoot config = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: false)
            .Build();
        LogManager.Configuration = new NLogLoggingConfiguration(config.GetSection("NLog"));
        return config;
    }

    /// <summary>
    /// Runs the startup routine off the UI thread, so the splash keeps animating, and returns the
    /// container it built.
    /// </summary>
    public static Task<ServiceProvider> RunStartupRoutineAsync(IConfigurationRoot config, Logger logger, IWindowManager windowManager)
    {
        IStartupAction startupAction = StartupActionFactory.CreateStartupAction(new DiContainerConfigurationService(), config, windowManager);
        return Task.Run(() => startupAction.RunStartupRoutineAsync(logger));
    }

    private async Task _startAsync(IClassicDesktopStyleApplicationLifetime desktop, IConfigurationRoot config, Logger logger, WindowManager windowManager)
    {
        try
        {
            _diContainer = await RunStartupRoutineAsync(config, logger, windowManager);
            windowManager.OpenMainWindow(_diContainer);
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Startup failed.");
            await windowManager.ShowMessageAsync("Startup failed", "The program could not start: " + ex.Message);
            desktop.Shutdown(1);
        }
    }
}
