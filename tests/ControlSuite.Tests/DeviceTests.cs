/*
 * Starts the InstrumentStandIn program once for the test class and talks to it through a real
 * Device built as ServiceRegister builds it. The fixture walks up to the solution folder, points
 * the two variables at a fresh temporary folder, puts the programmer CLI build first on PATH, and
 * waits for the first "Plugged in" line the program prints. Tests connect, send settings, watch
 * the streamed events, and steer the program by appending commands such as "lid open", "pause" and
 * "unplug" to its control file. Every test disconnects in a finally block, and those that unplug
 * or flash wait for a newer "Plugged in" line so the next test finds the instrument back.
 */
using System.Diagnostics;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.ValueObjects;
using ControlSuiteInfrastructure.Services.DeviceComms;
using ControlSuiteInfrastructure.Services.FirmwareUpdates;
using Microsoft.Extensions.Logging.Abstractions;
using RpsCommonDomain.TraceAnalysis.Helpers;

namespace ControlSuite.Tests;

/// <summary>
/// Runs the instrument stand-in with its own folder and serial-port file, and puts the programmer
/// stand-in on PATH, for one test class; the variables are set back when it ends.
/// </summary>
public sealed class InstrumentStandInFixture : IDisposable
{
    /// <summary>
    /// Saved when the fixture is made and set back in Dispose; a variable that was unset is saved
    /// as null, which SetEnvironmentVariable turns back into no variable.
    /// </summary>
    private static readonly string[] Variables = ["INSTRUMENT_STANDIN_DIR", "WMI_WIN32_SERIALPORT_FILE", "PATH"];
    private readonly Dictionary<string, string?> _savedVariables = Variables.ToDictionary(name => name, Environment.GetEnvironmentVariable);
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "device-tests-" + Guid.NewGuid().ToString("N"));
    private readonly List<string> _output = new();
    private readonly Process _process;

    public InstrumentStandInFixture()
    {
        var repo = AppContext.BaseDirectory;
        // Walks up from the test output folder until the folder holding ControlSuite.sln is found.
        while (!File.Exists(Path.Combine(repo, "ControlSuite.sln")))
            repo = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(repo))!;
        var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name; // bin/<configuration>/net10.0
        // The two programs are taken from the stubs build of the same configuration the tests were
        // built in.
        string BuildOutput(string project) => Path.Combine(repo, "stubs", project, "bin", configuration, "net10.0");

        Environment.SetEnvironmentVariable("INSTRUMENT_STANDIN_DIR", Path.Combine(_dir, "instrument"));
        Environment.SetEnvironmentVariable("WMI_WIN32_SERIALPORT_FILE", Path.Combine(_dir, "serialports.txt"));
        // Put first on PATH so the programmer CLI from this build is the one found.
        Environment.SetEnvironmentVariable("PATH",
            BuildOutput("STM32_Programmer_CLI") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

        // The packet router blocks a pool thread on each serial read; keep enough threads for the replies.
        ThreadPool.SetMinThreads(Math.Max(16, Environment.ProcessorCount), 16);
        var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        startInfo.ArgumentList.Add(Path.Combine(BuildOutput("InstrumentStandIn"), "InstrumentStandIn.dll"));
        _process = Process.Start(startInfo)!;
        _process.StandardInput.Close(); // as in CI: no console input
        // Lines arrive on another thread, hence the lock; a null line marks the end of the output.
        _process.OutputDataReceived += (_, e) => { lock (_output) if (e.Data is not null) _output.Add(e.Data); };
        _process.BeginOutputReadLine();
        // Allows up to 30 s for the program to report its first plug.
        WaitFor(() => PlugCount > 0, 30);
    }

    private IEnumerable<string> PluggedLines
    {
        // A copy is taken under the lock so callers can go through it without holding the lock.
        get { lock (_output) return _output.Where(l => l.StartsWith("Plugged in")).ToList(); }
    }

    public int PlugCount => PluggedLines.Count();

    /// <summary>The firmware version the stand-in last came up with.</summary>
    public string FirmwareVersion => PluggedLines.Last().Split("firmware ")[1].Split(',')[0];

    /// <summary>A typed command, given through the stand-in's control file.</summary>
    public void Send(string command) =>
        File.AppendAllText(Path.Combine(_dir, "instrument", "control"), command + "\n");

    public static void WaitFor(Func<bool> condition, double seconds = 5)
    {
        // Polls every 20 ms; the condition is checked once more for the assertion, so one that
        // turns true right at the deadline still passes.
        var stopwatch = Stopwatch.StartNew();
        while (!condition() && stopwatch.Elapsed.TotalSeconds < seconds)
            Thread.Sleep(20);
        Assert.True(condition(), $"not within {seconds} s");
    }

    public void Dispose()
    {
        // Asks the program to quit, kills it with its child processes after 5 s, then restores the
        // variables and removes the folder.
        Send("quit");
        if (!_process.WaitForExit(5000))
            _process.Kill(true);
        foreach (var (name, value) in _savedVariables)
            Environment.SetEnvironmentVariable(name, value);
        Directory.Delete(_dir, true);
    }
}

// Alone, so that other tests' load cannot starve the router's 200 ms reply wait.
[CollectionDefinition(nameof(DeviceTests), DisableParallelization = true)]
public class DeviceTestsCollection;

[Collection(nameof(DeviceTests))]
public class DeviceTests(InstrumentStandInFixture instrument) : IClassFixture<InstrumentStandInFixture>
{
    /// <summary>
    /// One shared instance, so a test can check with Assert.Same that the device keeps the object
    /// it was given.
    /// </summary>
    private static readonly DeviceSettings Settings = new()
    {
        TargetVoltage_mV = 500, TargetPressure_Pa = 100, TargetCurrentRangeHigh = true, TargetSampleRate_Hz = 250000
    };

    // Built as ServiceRegister registers it.
    private static Device NewDevice() => new(new WindowsPacketRouterFactory(), new CommandPacketFactory(),
        new Stm32ProgrammerServiceManager(NullLogger<Stm32ProgrammerServiceManager>.Instance), NullLogger<Device>.Instance);

    /// <summary>
    /// A connect is allowed 10 s; on failure SetUpAsync disconnects before the exception goes on.
    /// </summary>
    private static Task<Device> ConnectAsync() =>
        SetUpAsync(NewDevice(), device => device.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(10)));

    // As ConnectionService does after connecting.
    private static async Task<Device> StartSamplingAsync() => await SetUpAsync(await ConnectAsync(), async device =>
    {
        await device.UpdateDeviceSettingsAsync(Settings);
        await device.SendStartSamplingCommandAsync();
    });

    // A step that fails (a reply late on a busy machine) closes the port, which a later test's
    // connect would otherwise share.
    private static async Task<Device> SetUpAsync(Device device, Func<Device, Task> step)
    {
        // The original exception is rethrown after the disconnect, so the test fails with the
        // step's own error.
        try { await step(device); }
        catch
        {
            await device.DisconnectAsync();
            throw;
        }
        return device;
    }

    [Fact]
    public async Task Connecting_ReadsTheFirmwareVersion()
    {
        var device = await ConnectAsync();
        try
        {
            Assert.Equal(ConnectionStatusType.Connected, device.ConnectionState);
            Assert.Equal(instrument.FirmwareVersion, device.FirmwareVersion);
        }
        finally { await device.DisconnectAsync(); }
    }

    [Fact]
    public async Task UpdatingSettings_SetsTheClampVoltage_AndReadsItBack()
    {
        var device = await ConnectAsync();
        try
        {
            int? voltageEvent = null;
            float[]? samples = null;
            device.LiveVoltageChanged += (_, voltage) => voltageEvent = voltage;
            device.SamplesReceived += (_, received) => samples = received;

            await device.UpdateDeviceSettingsAsync(Settings);
            await device.SendStartSamplingCommandAsync();

            Assert.Equal(500, device.LiveVoltage);
            Assert.Equal(500, voltageEvent);
            Assert.Same(Settings, device.DeviceSettings);
            // The instrument's baseline is 0.2 nA per mV: +500 mV must arrive as +100 nA.
            InstrumentStandInFixture.WaitFor(() => samples is not null);
            Assert.InRange(samples!.Average(), 99.0, 101.0);
        }
        finally { await device.DisconnectAsync(); }
    }

    [Fact]
    public async Task StreamedPackets_RaiseSamples_Pressure_AndLidEvents()
    {
        var device = await StartSamplingAsync();
        try
        {
            int sampleBatches = 0;
            var pressures = new List<int>();
            bool? lidOpen = null;
            device.SamplesReceived += (_, _) => sampleBatches++;
            device.LivePressureChanged += (_, pressure) => { lock (pressures) pressures.Add(pressure); };
            device.LidStatusChanged += (_, open) => lidOpen = open;

            // The pressure climbs toward the 100 Pa setpoint, one change at a time.
            InstrumentStandInFixture.WaitFor(() => device.LivePressure == 100);
            // The pressure must have changed more than five times on its way, ending at 100.
            lock (pressures) Assert.True(pressures.Count > 5 && pressures[^1] == 100);
            Assert.True(sampleBatches > 10);

            instrument.Send("lid open");
            InstrumentStandInFixture.WaitFor(() => lidOpen == true);
            Assert.True(device.LidOpen);
        }
        finally
        {
            // The lid is closed again even on failure, so later tests start with it shut.
            instrument.Send("lid close");
            await device.DisconnectAsync();
        }
    }

    [Fact]
    public async Task PausedStream_TimesOut_AndReturningSamplesReconnect()
    {
        var device = await StartSamplingAsync();
        try
        {
            var states = new List<ConnectionStatusType>();
            // Waits for Connected before subscribing, so only the changes caused by pause and
            // resume are recorded.
            InstrumentStandInFixture.WaitFor(() => device.ConnectionState == ConnectionStatusType.Connected);
            device.ConnectionStatusChanged += (_, state) => { lock (states) states.Add(state); };

            instrument.Send("pause");
            InstrumentStandInFixture.WaitFor(() => device.ConnectionState == ConnectionStatusType.TimedOut);
            instrument.Send("resume");
            InstrumentStandInFixture.WaitFor(() => device.ConnectionState == ConnectionStatusType.Connected);
            // Exactly one drop to TimedOut and one return to Connected, in that order.
            lock (states) Assert.Equal([ConnectionStatusType.TimedOut, ConnectionStatusType.Connected], states);
        }
        finally
        {
            // Sent again in case the test failed before its own resume.
            instrument.Send("resume");
            await device.DisconnectAsync();
        }
    }

    [Fact]
    public async Task ChangedSampleRate_IsFilteredForTheNewRate()
    {
        var device = await ConnectAsync();
        try
        {
            await device.UpdateDeviceSettingsAsync(new DeviceSettings
            {
                TargetVoltage_mV = 500, TargetPressure_Pa = 100, TargetCurrentRangeHigh = true, TargetSampleRate_Hz = 125000
            });
            await device.SendStartSamplingCommandAsync();
            // The same 20 kHz filter built for 125 kHz, run over the same samples; its start-up
            // differences have died out after the first packets.
            var reference = new SampleFilter(125000, 20000);
            float[] expected = [];
            int batches = 0;
            double largestDifference = 0;
            // Each raw batch is filtered by the reference; Zip pairs it with the device's filtered
            // batch and stops at the shorter one.
            device.SamplesReceived += (_, samples) => expected = reference.ApplyBesselFilter(samples);
            device.FilteredSamplesReceived += (_, filtered) =>
            {
                // The first three batches are left out of the comparison.
                if (Interlocked.Increment(ref batches) > 3)
                    largestDifference = Math.Max(largestDifference, filtered.Zip(expected, (a, b) => Math.Abs(a - b)).Max());
            };

            InstrumentStandInFixture.WaitFor(() => Volatile.Read(ref batches) > 8);
            Assert.InRange(largestDifference, 0, 0.001);
        }
        finally { await device.DisconnectAsync(); }
    }

    [Fact]
    public async Task UnpluggedInstrument_IsReportedDisconnected()
    {
        var device = await ConnectAsync();
        // Taken before unplugging, so the finally block can wait for a newer "Plugged in" line.
        int plugCount = instrument.PlugCount;
        try
        {
            instrument.Send("unplug");
            InstrumentStandInFixture.WaitFor(() => device.ConnectionState == ConnectionStatusType.Disconnected);
        }
        finally
        {
            await device.DisconnectAsync();
            instrument.Send("plug");
            InstrumentStandInFixture.WaitFor(() => instrument.PlugCount > plugCount);
        }
    }

    [Fact]
    public async Task Disconnecting_WhileNoInstrumentIsFound_EndsTheConnect()
    {
        int plugCount = instrument.PlugCount;
        instrument.Send("unplug");
        // Waits until the program's tty file in its folder is gone before connecting.
        InstrumentStandInFixture.WaitFor(() => !File.Exists(Path.Combine(Environment.GetEnvironmentVariable("INSTRUMENT_STANDIN_DIR")!, "tty")));
        var device = NewDevice();
        try
        {
            var connecting = device.ConnectAsync();
            await Task.Delay(1500); // retrying: no port is listed
            await device.DisconnectAsync();

            // The pending connect must end with OperationCanceledException within 5 s of the
            // disconnect.
            await Assert.ThrowsAsync<OperationCanceledException>(() => connecting.WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.Equal(ConnectionStatusType.Disconnected, device.ConnectionState);
        }
        finally
        {
            instrument.Send("plug");
            InstrumentStandInFixture.WaitFor(() => instrument.PlugCount > plugCount);
        }
    }

    [Fact]
    public async Task FirmwareUpdate_WithValidHex_ReconnectsWithTheNewVersion()
    {
        var device = await ConnectAsync();
        var hex = Path.GetTempFileName();
        try
        {
            // The programmer stand-in takes the version from the first data bytes: 7, 42.
            File.WriteAllLines(hex, [":04000000072A0102C8", ":00000001FF"]);
            // Flashing and reconnecting are allowed 30 s together.
            await device.UpdateDeviceFirmwareAsync(hex).WaitAsync(TimeSpan.FromSeconds(30));

            // Both the device and the program's latest plug line must report the new version.
            Assert.Equal("7.42", device.FirmwareVersion);
            Assert.Equal("7.42", instrument.FirmwareVersion);
        }
        finally
        {
            File.Delete(hex);
            await device.DisconnectAsync();
        }
    }

    [Fact]
    public async Task FirmwareUpdate_WithBrokenHex_FailsWithTheProgrammersOutput()
    {
        var device = await ConnectAsync();
        var hex = Path.GetTempFileName();
        int plugCount = instrument.PlugCount;
        try
        {
            File.WriteAllLines(hex, [":04000000072A0102C7", ":00000001FF"]); // checksum off by one
            var error = await Assert.ThrowsAsync<Exception>(() => device.UpdateDeviceFirmwareAsync(hex).WaitAsync(TimeSpan.FromSeconds(30)));

            // The programmer's output must be carried in the exception message, including its
            // checksum error line.
            Assert.Contains("Output shown", error.Message);
            Assert.Contains("Error: Wrong file format: line 1: checksum mismatch", error.Message);
        }
        finally
        {
            File.Delete(hex);
            instrument.Send("plug"); // power-cycle out of DFU with the old firmware
            InstrumentStandInFixture.WaitFor(() => instrument.PlugCount > plugCount);
            await device.DisconnectAsync();
        }
    }
}
