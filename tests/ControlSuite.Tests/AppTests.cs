/*
 * Starts the program through TestProgram and checks what a user would first meet. The first test
 * deletes the user settings file, then expects startup to write it again and every non-generic
 * service that ConfigureDiContainer registers to resolve from the started container. The second
 * writes broken JSON into that file and expects startup to go on, with the settings repository
 * then reading a 250000 Hz target sample rate. The third opens the main window headless, checks
 * that each panel's DataContext is its view model, clicks the settings button and expects its
 * flyout open with no binding warnings logged.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Logging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ControlSuiteApplication.ViewModels;
using ControlSuiteDomain.Services.Users;
using ControlSuiteInfrastructure.Services;
using ControlSuiteInfrastructure.Services.Directories;
using DraroBex;
using DraroBex.ServiceHelpers;
using DraroBex.Views.TemplatedControls;
using DraroBex.Views.UserControls;
using Microsoft.Extensions.DependencyInjection;
using RpsCommon.Files;

namespace ControlSuite.Tests;

/// <summary>
/// The program's start as App runs it, with no instrument: the startup routine, then the main
/// window under Avalonia.Headless.
/// </summary>
public class AppTests
{
    /// <summary>
    /// Keeps only binding-area events at Warning level or above, as chosen by IsEnabled; each one
    /// is stored with its source and, when given, its property values joined by " | ", so the
    /// window test can assert the list stays empty.
    /// </summary>
    private sealed class BindingErrorSink : ILogSink
    {
        public readonly List<string> Errors = new();
        public bool IsEnabled(LogEventLevel level, string area) => area == LogArea.Binding && level >= LogEventLevel.Warning;
        public void Log(LogEventLevel level, string area, object? source, string messageTemplate) => Errors.Add($"{source}: {messageTemplate}");
        public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
            => Errors.Add($"{source}: {messageTemplate} {string.Join(" | ", propertyValues)}");
    }

    [Fact]
    public async Task StartupRoutine_CreatesTheSettingsFile_AndEveryRegisteredServiceResolves()
    {
        string settingsPath = new ControlSuitePathsService().GetUserSettingsPath();
        // The folder is made and the file removed first, so the File.Exists check after startup
        // can only pass if startup wrote the file; File.Delete does nothing when the file is
        // already missing.
        Directory.CreateDirectory(Path.GetDirectoryName(settingsPath)!);
        File.Delete(settingsPath);
        var windowManager = new WindowManager();

        // This WindowManager instance is handed in so the test can check below that the container
        // returns the very same object.
        ServiceProvider container = await TestProgram.StartAsync(windowManager);
        try
        {
            Assert.True(File.Exists(settingsPath));
            // A second, separate ServiceCollection is filled by the same routine only to list what
            // the program registers; the object ConfigureDiContainer returns is disposed at once,
            // and open generic definitions are skipped below because GetService cannot build an
            // unbound generic type.
            var registrations = new ServiceCollection();
            new DiContainerConfigurationService().ConfigureDiContainer(registrations, App.LoadConfiguration(), new RpsFileHandleService()).Dispose();
            Assert.All(registrations.Where(registration => !registration.ServiceType.IsGenericTypeDefinition), registration => Assert.NotNull(container.GetService(registration.ServiceType)));
            Assert.Same(windowManager, container.GetRequiredService<IWindowManager>());
        }
        finally { await TestProgram.EndAsync(container); }
    }

    [Fact]
    public async Task Startup_ReplacesACorruptSettingsFile()
    {
        string settingsPath = new ControlSuitePathsService().GetUserSettingsPath();
        Directory.CreateDirectory(Path.GetDirectoryName(settingsPath)!);
        // Text that is not valid JSON, so startup has to cope with an unreadable settings file.
        File.WriteAllText(settingsPath, "{ not json");

        ServiceProvider container = await TestProgram.StartAsync(new TestWindowManager());
        try
        {
            Assert.Equal(250000u, (await container.GetRequiredService<IUserSettingsRepository>().GetUserSettingsAsync()).TargetSampleRate_Hz);
        }
        finally { await TestProgram.EndAsync(container); }
    }

    [Fact]
    public Task MainWindow_BindsEachPanelToItsViewModel_AndOpensTheUserSettingsFlyout() => TestProgram.Session.Dispatch<bool>(async () =>
    {
        var sink = new BindingErrorSink();
        // Set before startup so binding warnings raised while the window is built are caught too;
        // it is set back to null at the end.
        Avalonia.Logging.Logger.Sink = sink;
        var windowManager = new WindowManager();
        ServiceProvider container = await TestProgram.StartAsync(windowManager);
        var vm = container.GetRequiredService<MainWindowViewModel>();
        var topBannerVm = (TopBannerViewModel)vm.TopBannerViewModel;

        windowManager.OpenMainWindow(container);
        Window window = windowManager.MainWindow!;
        // Runs the dispatcher's queued work so the window's bindings and layout are done before
        // the visual tree is searched.
        Dispatcher.UIThread.RunJobs();
        // Single throws when a control type is missing or present twice, so every lookup also
        // proves there is exactly one of it.
        T Find<T>() where T : Control => window.GetVisualDescendants().OfType<T>().Single();

        // The two arrays are in the same order, so each view model is paired with the control that
        // must carry it as DataContext.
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
        // The button's centre is turned into window coordinates because MouseDown and MouseUp on
        // the headless window take window points; a press followed by a release makes one click.
        Point centre = settingsButton.TranslatePoint(new Point(settingsButton.Bounds.Width / 2, settingsButton.Bounds.Height / 2), window)!.Value;
        window.MouseDown(centre, MouseButton.Left);
        window.MouseUp(centre, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();

        var flyout = (Flyout)settingsButton.Flyout!;
        Assert.True(flyout.IsOpen);
        Assert.Same(topBannerVm.EditUserSettingsControlViewModel, ((EditUserSettingsControl)flyout.Content!).DataContext);
        Assert.Empty(sink.Errors);
        // The sink is cleared before the window closes and the container ends, so later tests do
        // not log into this list.
        Avalonia.Logging.Logger.Sink = null;
        window.Close();
        await TestProgram.EndAsync(container);
        return true;
    }, CancellationToken.None);
}
