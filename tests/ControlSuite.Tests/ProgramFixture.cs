using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.ValueObjects;
using ControlSuiteInfrastructure.Services;
using DraroBex;
using Microsoft.Extensions.DependencyInjection;
using NLog;

// The tests share process-wide environment variables (HOME, WMI_WIN32_SERIALPORT_FILE, ...).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ControlSuite.Tests;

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
/// The program as App starts it, with the instrument stand-in plugged in: a temporary home, the
/// startup routine run with a <see cref="TestWindowManager"/>, and the instrument connected and
/// sampling. One per test class (IClassFixture).
/// </summary>
public sealed class ProgramFixture : IDisposable
{
    private static readonly string[] SharedVariables = ["HOME", "XDG_CONFIG_HOME", "WMI_WIN32_SERIALPORT_FILE", "INSTRUMENT_STANDIN_DIR", "PATH"];
    private readonly Dictionary<string, string?> _savedVariables;
    private readonly string _home;
    private int _sampleBatches;

    public InstrumentStandInFixture Instrument { get; }
    public TestWindowManager WindowManager { get; } = new();
    public ServiceProvider Services { get; }
    public IDevice Device => Services.GetRequiredService<IDevice>();

    public ProgramFixture()
    {
        // AppTests' headless session sets these variables when it starts; start it first so that it
        // cannot overwrite ours in the middle of a test.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(AppTests).TypeHandle);
        _savedVariables = SharedVariables.ToDictionary(name => name, Environment.GetEnvironmentVariable);
        _home = Directory.CreateTempSubdirectory("program-home-").FullName;
        Environment.SetEnvironmentVariable("HOME", _home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(_home, ".config")).FullName);
        Instrument = new InstrumentStandInFixture();
        // Each packet router holds a pool thread on its serial read, and a router left by a
        // firmware update keeps its thread: without spare threads the 500 ms sample time-out and
        // the command replies come late.
        ThreadPool.SetMinThreads(64, 64);

        Services = App.RunStartupRoutineAsync(App.LoadConfiguration(), LogManager.GetCurrentClassLogger(), WindowManager)
            .WaitAsync(TimeSpan.FromSeconds(30)).GetAwaiter().GetResult();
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
    /// Ends the connection service's connect retries: a disconnect ends them, and it is repeated
    /// until a retry started by the last status change has begun.
    /// </summary>
    public static async Task StopConnectingAsync(IDevice device)
    {
        for (int i = 0; i < 12; i++)
        {
            await device.DisconnectAsync();
            await Task.Delay(250);
        }
    }

    public void Dispose()
    {
        // Unplugged, the connection service starts retrying; the retries are ended so that they
        // cannot take the next fixture's instrument.
        Instrument.Dispose();
        StopConnectingAsync(Device).Wait();
        Services.GetRequiredService<ITraceAnalysisTaskService>().StopAsync().Wait(5000);
        Services.Dispose();
        foreach (var (name, value) in _savedVariables)
            Environment.SetEnvironmentVariable(name, value);
        try { Directory.Delete(_home, true); } catch (IOException) { }
    }
}
