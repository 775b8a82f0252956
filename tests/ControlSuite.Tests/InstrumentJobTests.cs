/*
 * Drives the running program through its view models and, under Avalonia.Headless, through real
 * panels shown in windows, while the fixture's instrument takes commands such as plug, unplug, lid
 * and aps. One program serves every test in the class, so tests that change targets apply 0 Pa and
 * 0 mV before ending, and the firmware test waits for sampling to resume. UI tests run their
 * bodies through TestProgram.Session.Dispatch. Input goes through Click and Type, each followed by
 * running pending UI jobs. Outcomes are awaited by polling with UntilAsync or
 * ProgramFixture.WaitFor.
 */
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ControlSuiteApplication.UseCases;
using ControlSuiteApplication.ViewModels;
using ControlSuiteApplication.ViewModels.UserControls;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.Services.Users;
using ControlSuiteInfrastructure.Services.Directories;
using DraroBex;
using DraroBex.Views.TemplatedControls;
using DraroBex.Views.UserControls;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using NLog.Targets;
using ScottPlot;
using ScottPlot.Avalonia;

namespace ControlSuite.Tests;

/// <summary>
/// The instrument, settings and plot jobs, run in the program as the startup routine builds it,
/// with the instrument stand-in; the panels a user works with run under Avalonia.Headless.
/// </summary>
public class InstrumentJobTests(ProgramFixture program) : IClassFixture<ProgramFixture>
{
    /// <summary>
    /// These properties resolve from the fixture's services on every use and cast the
    /// interface-typed child view models to the concrete types whose members the tests read.
    /// </summary>
    private MainWindowViewModel MainWindow => program.Services.GetRequiredService<MainWindowViewModel>();
    private TopBannerViewModel TopBanner => (TopBannerViewModel)MainWindow.TopBannerViewModel;
    private EditUserSettingsControlViewModel UserSettings => (EditUserSettingsControlViewModel)TopBanner.EditUserSettingsControlViewModel;
    private LiveDisplayViewModel LiveDisplay => (LiveDisplayViewModel)MainWindow.LiveDisplayViewModel;

    /// <summary>Stages the targets and applies them, as the Apply button does.</summary>
    private async Task ApplyAsync(int pressure_Pa, int voltage_mV)
    {
        // The sample rate is not touched here and keeps whatever value is staged.
        var staged = program.Services.GetRequiredService<StagedDeviceSettings>();
        staged.Pressure.Value = pressure_Pa;
        staged.Voltage.Value = voltage_mV;
        await program.Services.GetRequiredService<IUpdateDeviceSettingsActionFactory>().CreateUpdateDeviceSettingsAction().UpdateDeviceSettingsAsync();
    }

    private static Window Show(Control content)
    {
        // Showing the window and running pending jobs lets layout finish, so controls have bounds
        // and visual descendants before the test looks for them.
        var window = new Window { Width = 1000, Height = 600, Content = content };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    internal static void Click(Window window, Control control)
    {
        // The control's centre is translated into window coordinates because the headless mouse
        // events are raised on the window.
        Point centre = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(centre, MouseButton.Left);
        window.MouseUp(centre, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    private static void Type(Window window, TextBox textBox, string text)
    {
        // Focusing the box and selecting all makes the typed text replace the box's content
        // instead of adding to it.
        textBox.Focus();
        textBox.SelectAll();
        window.KeyTextInput(text);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Waits on the UI thread, running its jobs, until the condition holds.</summary>
    private static async Task UntilAsync(Func<bool> condition, double seconds = 10)
    {
        // Each 20 ms pass runs UI jobs so bindings and commands keep moving. The condition is
        // checked once more after the loop, so the assertion fails only if it still does not hold
        // at the timeout.
        var stopwatch = Stopwatch.StartNew();
        while (!condition() && stopwatch.Elapsed.TotalSeconds < seconds)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Assert.True(condition(), $"not within {seconds} s");
    }

    internal static string WriteHex(string content)
    {
        // Each call writes into a new temporary directory, so files from different tests never
        // collide.
        string path = Path.Combine(Directory.CreateTempSubdirectory("firmware-").FullName, "firmware.hex");
        File.WriteAllText(path, content);
        return path;
    }

    [Fact]
    public void Startup_ShowsItsSteps_CreatesTheSettingsFile_ShowsTheVersion_AndWritesTheLog()
    {
        // The fixture's window manager recorded these splash messages during startup, in this
        // order.
        Assert.Equal(["Loading user settings...", "Starting services...", "Connecting to the instrument..."], program.WindowManager.SplashMessages);
        Assert.True(File.Exists(new ControlSuitePathsService().GetUserSettingsPath()));
        Assert.Matches(@"^Version: \d+\.\d+\.\d+$", TopBanner.PCSVersion);
        // The log is opened with ReadWrite sharing because the running logger still holds it open,
        // and Single() expects exactly one file in the folder.
        string logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brirorex", "Logs");
        using var log = new StreamReader(new FileStream(Directory.GetFiles(logs).Single(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        Assert.Contains("Startup routine complete.", log.ReadToEnd());
    }

    [Fact]
    public void Instrument_ConnectsAtStart_ShowsDisconnectedWhenUnplugged_AndReconnectsByItself()
    {
        var controls = (DeviceControlsViewModel)MainWindow.DeviceControlsViewModel;
        Assert.Equal("Connected", controls.ConnectionStatusViewModel.StatusText);
        Assert.Equal("Version " + program.Instrument.FirmwareVersion, UserSettings.FirmwareVersionMessage);

        // Unplugging takes effect asynchronously, so the status text is polled for up to 15 s, and
        // both the controls and the live display must then show disconnected.
        program.Instrument.Send("unplug");
        ProgramFixture.WaitFor(() => controls.ConnectionStatusViewModel.StatusText == "Not Connected", 15);
        Assert.True(controls.IsDisconnected);
        Assert.True(LiveDisplay.IsDisconnected);

        program.Instrument.Send("plug");
        // The test takes no reconnect step of its own; resumed sampling shows that the program
        // reconnected by itself.
        program.WaitUntilSampling();
        Assert.Equal("Connected", controls.ConnectionStatusViewModel.StatusText);
        Assert.False(controls.IsDisconnected);
    }

    [Fact]
    public async Task LiveReadouts_FollowTheInstrument()
    {
        await ApplyAsync(50, 100);

        ProgramFixture.WaitFor(() => LiveDisplay.LivePressureViewModel.Value == "50");
        Assert.Equal("100", LiveDisplay.LiveVoltageViewModel.Value);
        // The stand-in's white noise is 20 pA.
        ProgramFixture.WaitFor(() => double.Parse(LiveDisplay.LiveRMSViewModel.Value) is > 15 and < 25);
        // Targets return to zero so that later tests in the shared program start from 0 Pa and 0
        // mV.
        await ApplyAsync(0, 0);
    }

    [Fact]
    public void LidAndPressureSystemIndicators_FollowTheInstrument()
    {
        var controls = (DeviceControlsViewModel)MainWindow.DeviceControlsViewModel;
        void Expect(string command, IDeviceStatusViewModel indicator, string text)
        {
            // Each command is sent and its indicator polled before the next one, so the states are
            // checked strictly in this order.
            program.Instrument.Send(command);
            ProgramFixture.WaitFor(() => indicator.StatusText == text);
        }

        Expect("lid open", controls.LidStatusViewModel, "Open");
        Expect("lid close", controls.LidStatusViewModel, "Closed");
        Expect("aps 1", controls.ApsStatusViewModel, "Calibrating");
        Expect("aps 5", controls.ApsStatusViewModel, "Leak");
        Expect("aps 3", controls.ApsStatusViewModel, "Error");
        Expect("aps 2", controls.ApsStatusViewModel, "Active");
    }

    [Fact]
    public Task DeviceControls_RefuseBadEntries_ApplySendsTheTargets_AndZeroSetsThePressureToZero() => TestProgram.Session.Dispatch(async () =>
    {
        var controls = (DeviceControlsViewModel)MainWindow.DeviceControlsViewModel;
        var device = program.Device;
        Window window = Show(new DeviceControls { DataContext = controls });
        // The pressure box is the only box with a button; the voltage box is picked by its
        // DataContext among the plain boxes.
        TextBox pressure = window.GetVisualDescendants().OfType<DeviceControlsBoxTextBoxWithButton>().Single().GetVisualDescendants().OfType<TextBox>().Single();
        var voltageBox = window.GetVisualDescendants().OfType<DeviceControlsBoxTextBox>().Single(b => b.DataContext == controls.StagedVoltageViewModel);
        TextBox voltage = voltageBox.GetVisualDescendants().OfType<TextBox>().Single();
        var buttons = window.GetVisualDescendants().OfType<BrirorexTextButton>().ToList();
        var apply = buttons.Single(b => b.DataContext == controls.ApplyDeviceSettingsButtonViewModel);
        // The panel holds only two text buttons, so the one that is not Apply is Zero.
        var zero = buttons.Single(b => b != apply);
        bool MessageShown() => voltageBox.GetVisualDescendants().OfType<TextBlock>()
            .Any(t => t.Text == controls.StagedVoltageViewModel.InvalidEntryString && t.IsEffectivelyVisible);

        // "3000" is past the 2000 mV limit and "1-2" is not an integer. Either one must show the
        // voltage box's invalid-entry message and disable Apply.
        foreach (string bad in new[] { "3000", "1-2" })
        {
            Type(window, voltage, bad);
            Assert.True(MessageShown(), bad);
            Assert.False(apply.IsEffectivelyEnabled, bad);
        }

        Type(window, voltage, "100");
        Type(window, pressure, "50");
        Assert.False(MessageShown());
        // Apply becomes enabled through bindings after validation, so the test polls for it rather
        // than asserting at once.
        await UntilAsync(() => apply.IsEffectivelyEnabled);
        // The task is taken before the click so the command's end cannot be missed. Success also
        // needs the instrument's live values to reach the targets.
        Task applied = ProgramFixture.NextEnd(apply.Command!);
        Click(window, apply);
        await UntilAsync(() => applied.IsCompleted && device.LiveVoltage == 100 && device.LivePressure == 50);

        await UntilAsync(() => zero.IsEffectivelyEnabled);
        Task zeroed = ProgramFixture.NextEnd(zero.Command!);
        Click(window, zero);
        // Zero clears only the pressure: the box text returns to "0", and the voltage target stays
        // at 100 mV.
        await UntilAsync(() => zeroed.IsCompleted && device.LivePressure == 0 && pressure.Text == "0");
        Assert.Equal(100, device.DeviceSettings.TargetVoltage_mV);
        window.Close();
        await ApplyAsync(0, 0);
        return true;
    }, CancellationToken.None);

    [Fact]
    public Task SampleRateSelection_AppliesTheRate_AndKeepsItInTheUserSettings() => TestProgram.Session.Dispatch(async () =>
    {
        Window window = Show(new EditUserSettingsControl { DataContext = UserSettings });
        var comboBox = window.GetVisualDescendants().OfType<ComboBox>().Single();
        var userSettings = program.Services.GetRequiredService<IUserSettingsRepository>();
        // Selecting a rate waits until the combo box is enabled.
        await UntilAsync(() => comboBox.IsEffectivelyEnabled);
        // The selection starts an update that nothing awaits; its last step logs this line.
        int updatesEnded = 0;
        // An NLog MethodCallTarget limited to UpdateDeviceSettingsAction's logger at Info counts
        // the finished updates. Interlocked guards the count because the log call can come from
        // another thread. ReconfigExistingLoggers makes loggers that already exist pick up the new
        // rule.
        LogManager.Configuration!.AddRuleForOneLevel(NLog.LogLevel.Info, new MethodCallTarget("updates-ended", (logEvent, _) =>
        {
            if (logEvent.FormattedMessage == "Updated trace analysis to reflect new sample rate")
                Interlocked.Increment(ref updatesEnded);
        }), typeof(UpdateDeviceSettingsAction).FullName!);
        LogManager.ReconfigExistingLoggers();

        comboBox.SelectedItem = SampleRates.Rate500KSps;

        await UntilAsync(() => updatesEnded == 1);
        Assert.Equal(500000u, program.Device.DeviceSettings.TargetSampleRate_Hz);
        // The applied rate is also stored in the user settings repository.
        Assert.Equal(500000u, (await userSettings.GetUserSettingsAsync()).TargetSampleRate_Hz);
        // Selecting 250 kS/s again leaves the shared instrument at 250 000 Hz for later tests.
        comboBox.SelectedItem = SampleRates.Rate250KSps;
        await UntilAsync(() => updatesEnded == 2);
        Assert.Equal(250000u, program.Device.DeviceSettings.TargetSampleRate_Hz);
        window.Close();
        return true;
    }, CancellationToken.None);

    [Fact]
    public Task FirmwareUpdate_FlashesAndReconnectsWithTheNewVersion_CancelDoesNothing() => TestProgram.Session.Dispatch(async () =>
    {
        Window window = Show(new EditUserSettingsControl { DataContext = UserSettings });
        var update = window.GetVisualDescendants().OfType<BrirorexTextButton>().Single();
        var results = program.WindowManager.FirmwareUpdateResults;
        int plugCount = program.Instrument.PlugCount;

        // With HexFile null, the file choice returns nothing. The half-second wait then checks
        // that no flash result was reported and that the instrument was not replugged.
        program.WindowManager.HexFile = null;
        Click(window, update);
        await Task.Delay(500);
        Assert.Empty(results);
        Assert.Equal(plugCount, program.Instrument.PlugCount);

        // Version 4.11: the first data record's first two bytes.
        program.WindowManager.HexFile = WriteHex(":02000000040BEF\n:00000001FF\n");
        Click(window, update);
        // The 30 s limit covers the flash and the reconnect, after which the version message
        // changes; waiting for sampling leaves the instrument ready for the next test.
        await UntilAsync(() => results.Count == 1, 30);
        Assert.True(results[0]);
        await UntilAsync(() => UserSettings.FirmwareVersionMessage == "Version 4.11");
        program.WaitUntilSampling();
        window.Close();
        return true;
    }, CancellationToken.None);

    [Fact]
    public Task TracePlot_Scrolls_ZoomsWithinLimits_FollowsTheBaseline_ResetsZoom_AndSavesAnImage() => TestProgram.Session.Dispatch(async () =>
    {
        var tracePlot = (ITracePlotViewModel)LiveDisplay.TracePlotViewModel;
        var zoom = tracePlot.ZoomManager;
        Window window = Show(new TracePlot { DataContext = tracePlot });
        var plot = window.GetVisualDescendants().OfType<AvaPlot>().Single();
        var menu = (AvaPlotMenu)plot.Menu!;
        var zoomButtons = window.GetVisualDescendants().OfType<GraphZoomButtons>().ToList();
        Button ButtonFor(Func<GraphZoomButtons, System.Windows.Input.ICommand> command) =>
            zoomButtons.SelectMany(z => z.GetVisualDescendants().OfType<Button>().Where(b => b.Command == command(z) && b.IsEffectivelyVisible)).Single();
        AxisLimits Limits() => plot.Plot.Axes.GetLimits();

        // The stand-in's baseline is 0.2 nA per mV: the Y axis re-centres on 20 nA, then on 10 nA.
        await ApplyAsync(0, 100);
        // Targets of 100 mV and then 50 mV must move the Y axis centre to within 0.5 nA of the
        // expected baseline.
        await UntilAsync(() => Math.Abs(Limits().VerticalCenter - 20) < 0.5);
        await ApplyAsync(0, 50);
        await UntilAsync(() => Math.Abs(Limits().VerticalCenter - 10) < 0.5);

        // The top button takes YZoom from 2 to 1, and the vertical span then settles at 2.
        Click(window, ButtonFor(z => z.TopButtonCommand));
        Assert.Equal(1, zoom.YZoom);
        await UntilAsync(() => Math.Abs(Limits().VerticalSpan - 2) < 0.01);
        Click(window, ButtonFor(z => z.BottomButtonCommand));
        Assert.Equal(2, zoom.YZoom);
        // XZoom halves from 10 s with each click. Six clicks reach 10 / 64 ≈ 0.156 s, and the last
        // two are refused because another halving would give 0.078 s. One left click then doubles
        // it to 10 / 32 ≈ 0.31 s.
        for (int i = 0; i < 8; i++)
            Click(window, ButtonFor(z => z.RightButtonCommand));
        Assert.Equal(10 / 64.0, zoom.XZoom); // the next step would pass 0.1 s
        Click(window, ButtonFor(z => z.LeftButtonCommand));
        Assert.Equal(10 / 32.0, zoom.XZoom);

        // The trace scrolls: each wrap of the 0.3 s window moves the X axis on.
        await UntilAsync(() => Limits().HorizontalSpan < 0.4);
        // The left edge must move on by more than 0.3 s, which happens as the trace keeps wrapping
        // the short window.
        double left = Limits().Left;
        await UntilAsync(() => Limits().Left > left + 0.3);

        // The menu item's action is called directly with the plot, and Reset Zoom restores XZoom
        // 10 and YZoom 2, with the X span back near 10 s.
        menu.ContextMenuItems.Single(item => item.Label == "Reset Zoom").OnInvoke(plot.Plot);
        Assert.Equal((10.0, 2.0), (zoom.XZoom, zoom.YZoom));
        await UntilAsync(() => Limits().HorizontalSpan > 9);

        // The save dialog suggests this name; saving to it must write a PNG.
        menu.ContextMenuItems.Single(item => item.Label == "Save Image").OnInvoke(plot.Plot);
        // The test saves to the menu's suggested file name in a fresh folder at 400 × 300, and
        // ImageFormats.FromFilename chooses the format from that name's extension.
        string path = Path.Combine(Directory.CreateTempSubdirectory("plot-image-").FullName, menu.DefaultSaveImageFilename);
        plot.Plot.Save(path, 400, 300, ImageFormats.FromFilename(path));
        // The first four bytes must be the PNG file signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(path)[..4]);
        window.Close();
        await ApplyAsync(0, 0);
        return true;
    }, CancellationToken.None);

    [Fact]
    public Task FwhmPlot_KeepsItsInitialRange_WhileRendersBringNoBlockades() => TestProgram.Session.Dispatch(async () =>
    {
        // At 0 mV the stand-in's trace has no blockades, so every render finds no new points.
        var fwhm = MainWindow.BlockadeFwhmHistogramViewModel;
        // Renders are counted with Interlocked because RenderRequested may be raised off the UI
        // thread.
        int renders = 0;
        fwhm.RenderRequested += (_, _) => Interlocked.Increment(ref renders);
        Window window = Show(new BlockadeFwhmPlot { DataContext = fwhm });
        var plot = window.GetVisualDescendants().OfType<AvaPlot>().Single();

        // After more than two renders, one more job pass applies any pending layout, and the X
        // axis must still run from 0 to 0.1.
        await UntilAsync(() => renders > 2);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal((0.0, 0.1), (plot.Plot.Axes.GetLimits().Left, plot.Plot.Axes.GetLimits().Right));
        window.Close();
        return true;
    }, CancellationToken.None);

    [Fact]
    public async Task OutputDirectory_BrowseSetsItForTheNextRecording_CancelLeavesIt()
    {
        var box = UserSettings.OutputDirectoryBoxViewModel;
        var recordingDetails = program.Services.GetRequiredService<IRecordingDetails>();
        string folder = Directory.CreateTempSubdirectory("output-").FullName;

        // The window manager's Folder is what the folder dialog returns, and setting it to null
        // cancels the choice.
        program.WindowManager.Folder = folder;
        box.BrowseCommand.Execute(null);
        // The chosen folder must reach both the recording details and the box's own path.
        ProgramFixture.WaitFor(() => recordingDetails.OutputDirectoryPath == folder);
        Assert.Equal(folder, box.DirectoryPath);

        program.WindowManager.Folder = null;
        box.BrowseCommand.Execute(null);
        // After a cancelled browse the earlier folder stays; the 300 ms wait gives any change time
        // to appear.
        await Task.Delay(300);
        Assert.Equal(folder, recordingDetails.OutputDirectoryPath);
    }
}

/// <summary>
/// A failed flash leaves the instrument in DFU mode until it and the program are restarted, so it
/// runs in a program of its own.
/// </summary>
public class FirmwareFailureTests(ProgramFixture program) : IClassFixture<ProgramFixture>
{
    [Fact]
    public async Task FirmwareUpdate_WithABrokenFile_EndsInTheFailureWindow()
    {
        // The firmware button's ClickAction is executed directly, with no panel shown.
        var userSettings = (EditUserSettingsControlViewModel)((TopBannerViewModel)program.Services.GetRequiredService<MainWindowViewModel>().TopBannerViewModel).EditUserSettingsControlViewModel;
        program.WindowManager.HexFile = InstrumentJobTests.WriteHex(":02000000040BEE\n:00000001FF\n"); // checksum off by one

        userSettings.UpdateFirmwareButtonViewModel.ClickAction.Execute(null);

        // Even a failed flash must report exactly one result, and that result is false, within 30
        // s.
        ProgramFixture.WaitFor(() => program.WindowManager.FirmwareUpdateResults.Count == 1, 30);
        Assert.False(program.WindowManager.FirmwareUpdateResults[0]);
    }
}
