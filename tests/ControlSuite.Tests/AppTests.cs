using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Logging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ControlSuiteApplication.ViewModels;
using ControlSuiteInfrastructure.Services;
using ControlSuiteInfrastructure.Services.Directories;
using DraroBex;
using DraroBex.ServiceHelpers;
using DraroBex.Views.TemplatedControls;
using DraroBex.Views.UserControls;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using ReactiveUI.Avalonia;
using RpsCommon.Files;

namespace ControlSuite.Tests;

/// <summary>
/// The program's start as App runs it: the startup routine, then the main window under
/// Avalonia.Headless. The settings and output folders go to a temporary home, because the paths
/// service takes them from the user's folders.
/// </summary>
public class AppTests
{
    public static class HeadlessApp
    {
        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions())
            .UseReactiveUI(_ => { });
    }

    private sealed class BindingErrorSink : ILogSink
    {
        public readonly List<string> Errors = new();
        public bool IsEnabled(LogEventLevel level, string area) => area == LogArea.Binding && level >= LogEventLevel.Warning;
        public void Log(LogEventLevel level, string area, object? source, string messageTemplate) => Errors.Add($"{source}: {messageTemplate}");
        public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
            => Errors.Add($"{source}: {messageTemplate} {string.Join(" | ", propertyValues)}");
    }

    internal static readonly HeadlessUnitTestSession Session;

    static AppTests()
    {
        string home = Directory.CreateTempSubdirectory("drarobex-home-").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(home, ".config")).FullName);
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        // No serial port is listed, so the startup routine finds no instrument and a stand-in left running is not taken.
        Environment.SetEnvironmentVariable("WMI_WIN32_SERIALPORT_FILE", Path.Combine(home, "serialports.txt"));
        Session = HeadlessUnitTestSession.StartNew(typeof(HeadlessApp));
    }

    private static Task<ServiceProvider> _startAsync(IWindowManager windowManager)
        => App.RunStartupRoutineAsync(App.LoadConfiguration(), LogManager.GetCurrentClassLogger(), windowManager);

    [Fact]
    public async Task StartupRoutine_CreatesTheSettingsFile_AndEveryRegisteredServiceResolves()
    {
        string settingsPath = new ControlSuitePathsService().GetUserSettingsPath();
        Directory.CreateDirectory(Path.GetDirectoryName(settingsPath)!);
        File.Delete(settingsPath);
        var windowManager = new WindowManager();

        using ServiceProvider container = await _startAsync(windowManager);

        Assert.True(File.Exists(settingsPath));
        var registrations = new ServiceCollection();
        new DiContainerConfigurationService().ConfigureDiContainer(registrations, App.LoadConfiguration(), new RpsFileHandleService()).Dispose();
        Assert.All(registrations.Where(registration => !registration.ServiceType.IsGenericTypeDefinition), registration => Assert.NotNull(container.GetService(registration.ServiceType)));
        Assert.Same(windowManager, container.GetRequiredService<IWindowManager>());
        await ProgramFixture.StopConnectingAsync(container.GetRequiredService<ControlSuiteDomain.Entities.Device.IDevice>()); // ends the connect retries
    }

    [Fact]
    public Task MainWindow_BindsEachPanelToItsViewModel_AndOpensTheUserSettingsFlyout() => Session.Dispatch<bool>(async () =>
    {
        var sink = new BindingErrorSink();
        Avalonia.Logging.Logger.Sink = sink;
        var windowManager = new WindowManager();
        using ServiceProvider container = await _startAsync(windowManager);
        var vm = container.GetRequiredService<MainWindowViewModel>();
        var topBannerVm = (TopBannerViewModel)vm.TopBannerViewModel;

        windowManager.OpenMainWindow(container);
        Window window = windowManager.MainWindow!;
        Dispatcher.UIThread.RunJobs();
        T Find<T>() where T : Control => window.GetVisualDescendants().OfType<T>().Single();

        Assert.Equal(new object[]
            {
                vm.TopBannerViewModel, vm.RecordingDetailsViewModel, vm.LiveDisplayViewModel, vm.DeviceControlsViewModel,
                vm.BlockadeDetailsViewModel, vm.BlockadeFwhmHistogramViewModel, vm.BlockadeMagnitudePlotViewModel, vm.BlockadeCountPlotViewModel
            },
            new[]
            {
                Find<TopBanner>().DataContext, Find<RecordingDetails>().DataContext, Find<LiveDisplay>().DataContext, Find<DeviceControls>().DataContext,
                Find<BlockadeDetails>().DataContext, Find<BlockadeFwhmPlot>().DataContext, Find<BlockadeMagnitudePlot>().DataContext, Find<BlockadeCountPlot>().DataContext
            });
        // The control themes carry the joins to the button view models.
        Assert.Equal(topBannerVm.StartStopButtonViewModel.ButtonText, Find<TopBanner>().GetVisualDescendants().OfType<BrirorexTextButton>().Single().Content);

        var settingsButton = window.GetVisualDescendants().OfType<BrirorexImageButton>().Single(b => b.Flyout is not null);
        Point centre = settingsButton.TranslatePoint(new Point(settingsButton.Bounds.Width / 2, settingsButton.Bounds.Height / 2), window)!.Value;
        window.MouseDown(centre, MouseButton.Left);
        window.MouseUp(centre, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();

        var flyout = (Flyout)settingsButton.Flyout!;
        Assert.True(flyout.IsOpen);
        Assert.Same(topBannerVm.EditUserSettingsControlViewModel, ((EditUserSettingsControl)flyout.Content!).DataContext);
        Assert.Empty(sink.Errors);
        window.Close();
        await ProgramFixture.StopConnectingAsync(container.GetRequiredService<ControlSuiteDomain.Entities.Device.IDevice>()); // ends the connect retries
        return true;
    }, CancellationToken.None);
}
