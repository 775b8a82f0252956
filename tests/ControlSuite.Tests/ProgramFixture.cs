using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Windows.Input;
using Avalonia;
using Avalonia.Headless;
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.ValueObjects;
using ControlSuiteInfrastructure.Services;
using ControlSuiteInfrastructure.Services.DeviceComms;
using DraroBex;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using ReactiveUI;
using ReactiveUI.Avalonia;

// The tests share process-wide environment variables (HOME, WMI_WIN32_SERIALPORT_FILE, ...).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ControlSuite.Tests;

/// <summary>
/// Starts and ends the program as App starts it, in this process. Before the first program starts
/// it sets the run's environment (a temporary home, a serial-port list with no instrument) and the
/// one headless Avalonia session that every UI test dispatches to.
/// </summary>
public static class TestProgram
{
    public static class HeadlessApp
    {
        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions())
            .UseReactiveUI(_ => { });
    }

    private sealed class NoInstrument : IPacketRouterFactory
    {
        public IPacketRouter CreatePacketRouter() => throw new IOException("This program has ended: it finds no instrument.");
    }

    /// <summary>
    /// One Application and UI thread for the whole run, set up here before any program exists. Set
    /// up anew for each test, the UI dispatcher went to whichever program thread touched it first
    /// in between, and a view left bound to a running program then threw on that thread.
    /// </summary>
    public static HeadlessUnitTestSession Session { get; }

    static TestProgram()
    {
        string home = Directory.CreateTempSubdirectory("drarobex-home-").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(home, ".config")).FullName);
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        // No serial port is listed, so a program started here finds no instrument.
        Environment.SetEnvironmentVariable("WMI_WIN32_SERIALPORT_FILE", Path.Combine(home, "serialports.txt"));
        Session = HeadlessUnitTestSession.StartNew(typeof(HeadlessApp), AvaloniaTestIsolationLevel.PerAssembly);
        Session.Dispatch(() => { }, CancellationToken.None).GetAwaiter().GetResult();
    }

    public static Task<ServiceProvider> StartAsync(IWindowManager windowManager)
        => App.RunStartupRoutineAsync(App.LoadConfiguration(), LogManager.GetCurrentClassLogger(), windowManager);

    /// <summary>
    /// Ends a program of this process: it keeps retrying a missing instrument for ever, reading the
    /// serial-port list each time, so its device is given a router factory that finds none before
    /// its link is closed; no retry of it can then take a later test's instrument.
    /// </summary>
    public static async Task EndAsync(ServiceProvider services)
    {
        var device = services.GetRequiredService<IDevice>();
        typeof(Device).GetField("_packetRouterFactory", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(device, new NoInstrument());
        await device.DisconnectAsync();
        await services.GetRequiredService<ITraceAnalysisTaskService>().StopAsync().WaitAsync(TimeSpan.FromSeconds(5));
        await services.DisposeAsync();
    }
}

/// <summary>
/// A window manager for the program under test: the pickers give what the test sets, and the
/// result windows are recorded instead of shown.
/// </summary>
public sealed class TestWindowManager : IWindowManager
{
    public string? HexFile { get; set; }
    public string? Folder { get; set; }
    public bool ConfirmCancel { get; set; } = true;
    public List<string> SplashMessages { get; } = new();
    public List<bool> FirmwareUpdateResults { get; } = new();
    public List<string> RecoveredRecordings { get; } = new();

    public Task<string?> OpenFolderDirectoryPickerAsync(CancellationToken cancellationToken = default) => Task.FromResult(Folder);
    public Task<string?> OpenHexFilePickerAsync(CancellationToken cancellationToken = default) => Task.FromResult(HexFile);
    public Task<bool> ConfirmCancelRecordingAsync() => Task.FromResult(ConfirmCancel);
    public void OpenRecordingRecoveredWindow(string recoveredFilePath) { lock (RecoveredRecordings) RecoveredRecordings.Add(recoveredFilePath); }
    public void OpenMainWindow(ServiceProvider diContainer) { }
    public void SetSplashScreenMessage(string message) { lock (SplashMessages) SplashMessages.Add(message); }
    public Task ShowFirmwareUpdateResultAsync(bool isSuccess)
    {
        lock (FirmwareUpdateResults) FirmwareUpdateResults.Add(isSuccess);
        return Task.CompletedTask;
    }
}

/// <summary>
/// The program as App starts it, with the instrument stand-in plugged in: a home of its own, the
/// startup routine run with a <see cref="TestWindowManager"/>, and the instrument connected and
/// sampling. One per test class (IClassFixture).
/// </summary>
public sealed class ProgramFixture : IDisposable
{
    private readonly TestHome _home;
    private int _sampleBatches;

    public InstrumentStandInFixture Instrument { get; }
    public TestWindowManager WindowManager { get; } = new();
    public ServiceProvider Services { get; }
    public IDevice Device => Services.GetRequiredService<IDevice>();

    public ProgramFixture()
    {
        _home = new TestHome("program-home-");
        Instrument = new InstrumentStandInFixture();
        // Each packet router holds a pool thread on its serial read, and a router left by a
        // firmware update keeps its thread: without spare threads the 500 ms sample time-out and
        // the command replies come late.
        ThreadPool.SetMinThreads(64, 64);

        Services = TestProgram.StartAsync(WindowManager).WaitAsync(TimeSpan.FromSeconds(30)).GetAwaiter().GetResult();
        Device.SamplesReceived += (_, _) => Interlocked.Increment(ref _sampleBatches);
        WaitUntilSampling();
    }

    /// <summary>Waits until the instrument is connected, set up and streaming again.</summary>
    public void WaitUntilSampling(double seconds = 15)
    {
        int batches = _sampleBatches;
        WaitFor(() => Device.ConnectionState == ConnectionStatusType.Connected && _sampleBatches > batches + 1, seconds);
    }

    public static void WaitFor(Func<bool> condition, double seconds = 5) => InstrumentStandInFixture.WaitFor(condition, seconds);

    /// <summary>
    /// Ends when the command's next run has ended; taken before the click, and heard on the UI
    /// thread. A test that went on once the device showed the new values left the rest of the
    /// command running into a later test.
    /// </summary>
    public static Task NextEnd(ICommand command) =>
        ((IReactiveCommand)command).IsExecuting.SkipWhile(running => !running).FirstAsync(running => !running).ToTask();

    public void Dispose()
    {
        // The instrument goes first, so that no connect of this program can still reach it.
        Instrument.Dispose();
        TestProgram.EndAsync(Services).Wait();
        _home.Dispose();
    }
}

/// <summary>
/// A temporary home for the programs of one test or fixture (their settings, logs and output),
/// set over the run's home, which is set back when it ends.
/// </summary>
public sealed class TestHome : IDisposable
{
    private static readonly string[] Variables = ["HOME", "XDG_CONFIG_HOME"];
    private readonly Dictionary<string, string?> _savedVariables;
    private readonly string _path;

    public TestHome(string prefix)
    {
        _ = TestProgram.Session; // the run's environment first, then this home over it
        _savedVariables = Variables.ToDictionary(name => name, Environment.GetEnvironmentVariable);
        _path = Directory.CreateTempSubdirectory(prefix).FullName;
        Environment.SetEnvironmentVariable("HOME", _path);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(_path, ".config")).FullName);
    }

    public void Dispose()
    {
        foreach (var (name, value) in _savedVariables)
            Environment.SetEnvironmentVariable(name, value);
        try { Directory.Delete(_path, true); } catch (IOException) { }
    }
}
