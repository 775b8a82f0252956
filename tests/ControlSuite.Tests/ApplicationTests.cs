/*
 * Builds the program's services and view models with its own Register extension methods, then
 * registers Fake proxies last for the instrument, the sample writer, the settings repository and
 * the window manager, so those are the ones resolved. Tests drive the graph by setting recording
 * states by hand, running commands and raising events on the fake device, then read button texts,
 * enabled flags and the calls the fakes recorded. Because the services react on other threads,
 * checks poll through WaitFor rather than assert at once. The last two tests build
 * WriteSamplesService and TraceTrackingManager directly with fakes around them.
 */
using System.Reflection;
using System.Windows.Input;
using ControlSuiteApplication.Services;
using ControlSuiteApplication.UseCases;
using ControlSuiteApplication.UseCases.Connect_Device;
using ControlSuiteApplication.UseCases.Lid_Handling_Actions;
using ControlSuiteApplication.ViewModels;
using ControlSuiteApplication.ViewModels.DeviceControls;
using ControlSuiteApplication.ViewModels.DialogWindows;
using ControlSuiteApplication.ViewModels.UserControls;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Entities.Users;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.Services.Users;
using ControlSuiteDomain.ValueObjects;
using ControlSuiteInfrastructure.Services;
using ControlSuiteInfrastructure.Services.Directories;
using DraroBex.DialogWindowPrompts;
using DraroBex.ServiceHelpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using RpsCommon.Files;
using RpsCommon.Idfs.Vcax;
using RpsCommonDomain.TraceAnalysis.DataStructures;

namespace ControlSuite.Tests;

/// <summary>
/// 003's services and view models joined through DI by ServiceRegister. Only the outside world is
/// faked: the instrument (IDevice), the sample writer, the settings file and the windows.
/// </summary>
public class ApplicationTests
{
    /// <summary>
    /// Target sample rate put into the fake device's settings and given to the trace analysis task.
    /// </summary>
    private const uint Rate_Hz = 250_000;

    /// <summary>
    /// Stand-in for any interface: records calls, returns preset or default values (completed
    /// tasks for async members), keeps event handlers so a test can raise the events.
    /// </summary>
    public class Fake : DispatchProxy
    {
        /// <summary>
        /// Keyed by member name without the get_ or set_ prefix, so a setter and getter share one
        /// entry and a method's preset result sits under its plain name; a preset is returned as it
        /// is, so an async member needs a Task, such as Task.FromResult, stored here.
        /// </summary>
        public readonly Dictionary<string, object?> Values = new();
        /// <summary>
        /// Every member name invoked, in order and with prefixes such as get_ or add_; the list is
        /// also the lock guarding all of the fake's state, so readers on other threads lock it too.
        /// </summary>
        public readonly List<string> Calls = new();
        /// <summary>
        /// Event name to the combined delegate of its current subscribers.
        /// </summary>
        private readonly Dictionary<string, Delegate?> _handlers = new();

        /// <summary>
        /// Create builds a proxy implementing T whose calls all go to Invoke; setUp runs on it
        /// before it is returned so tests can preset Values, and the cast through object is needed
        /// because T is not known to be Fake at compile time.
        /// </summary>
        public static T Of<T>(Action<Fake>? setUp = null) where T : class
        {
            var proxy = Create<T, Fake>();
            setUp?.Invoke((Fake)(object)proxy);
            return proxy;
        }

        /// <summary>
        /// Only works on an object made by Of; anything else gives an InvalidCastException.
        /// </summary>
        public static Fake Get(object proxy) => (Fake)proxy;

        /// <summary>
        /// The handler is read under the lock but run outside it, so handlers and other threads
        /// calling into the fake are not held up by the lock; the sender passed is the Fake itself,
        /// not the proxy, and nothing happens when no one subscribed.
        /// </summary>
        public void Raise<TArg>(string eventName, TArg arg)
        {
            Delegate? handler;
            lock (Calls) handler = _handlers.GetValueOrDefault(eventName);
            handler?.DynamicInvoke(this, arg);
        }

        /// <summary>
        /// Checks run in order: event add and remove, then setters, then presets (getters looked up
        /// without get_), then a default by return type. With nothing preset, Task gives a
        /// completed task, Task&lt;int&gt; gives a completed task with 0, Task&lt;string&gt; one
        /// with null, bool gives false and reference types null.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            var name = method!.Name;
            lock (Calls)
            {
                Calls.Add(name);
                // Delegate.Combine with a null first argument returns the second, so the first
                // subscriber is stored as is; removing the last one leaves null, which Raise then
                // skips.
                if (name.StartsWith("add_")) { _handlers[name[4..]] = Delegate.Combine(_handlers.GetValueOrDefault(name[4..]), (Delegate)args![0]!); return null; }
                if (name.StartsWith("remove_")) { _handlers[name[7..]] = Delegate.Remove(_handlers.GetValueOrDefault(name[7..]), (Delegate)args![0]!); return null; }
                if (name.StartsWith("set_")) { Values[name[4..]] = args![0]; return null; }
                if (Values.TryGetValue(name.StartsWith("get_") ? name[4..] : name, out var value)) return value;
            }
            var type = method.ReturnType;
            if (type == typeof(Task)) return Task.CompletedTask;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                // A value type result is its zero value from Activator; any reference type result
                // is null.
                var result = type.GenericTypeArguments[0].IsValueType ? Activator.CreateInstance(type.GenericTypeArguments[0]) : null;
                // Task.FromResult is generic, so it is closed over the result type by reflection
                // to give a Task of exactly the type the member declares.
                return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GenericTypeArguments[0]).Invoke(null, [result]);
            }
            // void members get null; other value types get a boxed zero value so the proxy can
            // unbox it.
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// Returns the provider together with the Fake behind the device and writer proxies, so tests
    /// can raise device events and read both call lists.
    /// </summary>
    private static (ServiceProvider Services, Fake Device, Fake Writer) Build()
    {
        _ = TestProgram.Session; // the view models post to the UI thread, which must be the session's
        var device = Fake.Of<IDevice>(d =>
        {
            // Any device member not preset here reads the default from Invoke, for example LidOpen
            // reads false until a test stores a value.
            d.Values["DeviceSettings"] = new DeviceSettings { TargetSampleRate_Hz = Rate_Hz };
            d.Values["ApsStatus"] = ApsStatusCodes.Standby;
        });
        var writer = Fake.Of<IWriteSamplesService>();
        var settings = Fake.Of<IUserSettingsRepository>(r =>
            r.Values["GetUserSettingsAsync"] = Task.FromResult(new UserSettings(Path.GetTempPath())));

        // The program's own registrations, then the outside world swapped for fakes (the last
        // registration of a service is the one resolved).
        var services = new ServiceCollection()
            .RegisterUseCases()
            .RegisterBackgroundTasks()
            .RegisterViewModels()
            .RegisterApplicationUtilities(new ConfigurationBuilder().Build())
            .RegisterGlobalDomainObjects()
            .RegisterDomainServices()
            .RegisterInfrastructureServices(new RpsFileHandleService())
            .AddSingleton(device)
            .AddSingleton(writer)
            .AddSingleton(settings)
            .AddSingleton(Fake.Of<IWindowManager>())
            .BuildServiceProvider();
        return (services, Fake.Get(device), Fake.Get(writer));
    }

    private static void WaitFor(Func<bool> condition)
    {
        // Polls every 5 ms for up to 10 s and fails the test with "timed out" once the deadline
        // passes; an exception thrown by the condition ends the wait at once.
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// Commands are run with a null parameter, as a button with no CommandParameter would run them.
    /// </summary>
    private static void Execute(ICommand command) => command.Execute(null);

    [Fact]
    public void ButtonsAndFieldLocksFollowTheRecordingStatesTheUseCasesSet()
    {
        var (services, device, writer) = Build();
        var details = services.GetRequiredService<IRecordingDetails>();
        var buttons = services.GetRequiredService<IButtonViewModelFactory>();
        var pauseResume = (PauseResumeButtonViewModel)buttons.CreatePauseResumeButtonViewModel();
        var startStop = buttons.CreateStartStopButtonViewModel();
        var fields = services.GetRequiredService<IRecordingDetailsViewModel>();
        // Resolved only so the service gets built; the lid part below relies on it reacting to
        // LidStatusChanged from the fake device.
        _ = services.GetRequiredService<ILidStatusService>();
        services.GetRequiredService<ITraceAnalysisTaskService>().Start(Rate_Hz);

        // Waits until the pause/resume and start/stop buttons reach the expected values, since
        // they update asynchronously, then asserts the two recording fields at once; the dilution
        // field is checked separately only where it matters.
        void Check(string startStopText, bool pauseEnabled, bool isPauseAction, bool fieldsEnabled)
        {
            WaitFor(() => pauseResume.IsEnabled == pauseEnabled && pauseResume.IsPauseAction == isPauseAction && startStop.ButtonText == startStopText);
            Assert.Equal(fieldsEnabled, fields.InvestigationNameViewModel.IsEnabled);
            Assert.Equal(fieldsEnabled, fields.RecordingTypeSliderViewModel.IsEnabled);
        }

        // StartRecordingAction: StartingRecording, then RecordingInProgress.
        details.CurrentRecordingState = RecordingState.StartingRecording;
        details.CurrentRecordingState = RecordingState.RecordingInProgress;
        Check("Stop & Save", pauseEnabled: true, isPauseAction: true, fieldsEnabled: false);
        Assert.False(fields.DilutionViewModel.IsEnabled);

        Execute(services.GetRequiredService<IPauseRecordingAction>().PauseRecordingCommand);
        Check("Stop & Save", pauseEnabled: true, isPauseAction: false, fieldsEnabled: false);
        // The pause command reaches the fake writer, which shows up as PauseAsync in its call
        // list.
        Assert.Contains("PauseAsync", writer.Calls);

        // LidStatusService: the lid opened while paused blocks resume until it closes.
        device.Raise("LidStatusChanged", true);
        Check("Stop & Save", pauseEnabled: false, isPauseAction: false, fieldsEnabled: false);
        // The lid opening while paused also moves the recording into its lid-open state.
        Assert.Equal(RecordingState.RecordingLidOpen, details.CurrentRecordingState);
        device.Raise("LidStatusChanged", false);
        Check("Stop & Save", pauseEnabled: true, isPauseAction: false, fieldsEnabled: false);

        Execute(services.GetRequiredService<IResumeRecordingAction>().ResumeRecordingCommand);
        Check("Stop & Save", pauseEnabled: true, isPauseAction: true, fieldsEnabled: false);
        Assert.Contains("Resume", writer.Calls);

        // StopRecordingAction: Saving, then NotInRecording.
        details.CurrentRecordingState = RecordingState.Saving;
        Check("Saving...", pauseEnabled: false, isPauseAction: true, fieldsEnabled: false);
        // While saving, the start/stop button itself is disabled, not only its text changed.
        Assert.False(startStop.IsEnabled);
        details.CurrentRecordingState = RecordingState.NotInRecording;
        Check("Start Recording", pauseEnabled: false, isPauseAction: true, fieldsEnabled: true);
        Assert.True(fields.DilutionViewModel.IsEnabled);

        // CancelRecordingAction: Cancelling, then NotInRecording.
        details.CurrentRecordingState = RecordingState.StartingRecording;
        details.CurrentRecordingState = RecordingState.RecordingInProgress;
        details.CurrentRecordingState = RecordingState.Cancelling;
        Check("Cancelling...", pauseEnabled: false, isPauseAction: false, fieldsEnabled: false);
        details.CurrentRecordingState = RecordingState.NotInRecording;
        Check("Start Recording", pauseEnabled: false, isPauseAction: true, fieldsEnabled: true);
    }

    [Fact]
    public void DeviceSettingLocksFollowTheConnectionTheRecordingAndAFirmwareUpdate()
    {
        var (services, device, _) = Build(); // the fake instrument reads as connected
        var staged = services.GetRequiredService<StagedDeviceSettings>();
        staged.Pressure.Value = 0;
        staged.Voltage.Value = 0;
        var details = services.GetRequiredService<IRecordingDetails>();
        var buttons = services.GetRequiredService<IButtonViewModelFactory>();
        var directory = services.GetRequiredService<IRecordingDetailsDirectoryBoxViewModel>();
        var firmware = buttons.CreateUpdateFirmwareButtonViewModel();
        var panel = services.GetRequiredService<IUserControlViewModelFactory>().CreateEditUserSettingsViewModel(firmware, directory);
        // The button of the staged pressure control, checked here alongside the firmware and
        // sample rate locks.
        var zero = ((IStagedTextBoxWithButtonDeviceControlViewModel)services.GetRequiredService<IDeviceControlViewModelFactory>()
            .CreateStagedPressureControlViewModel()).TextButtonViewModel;
        // Made with the instrument ready and no recording, they start enabled.
        Assert.True(zero.IsEnabled);
        Assert.True(panel.SampleRateSelectionIsEnabled);

        details.CurrentRecordingState = RecordingState.StartingRecording;
        details.CurrentRecordingState = RecordingState.RecordingInProgress;
        var dialog = services.GetRequiredService<IDialogWindowViewModelFactory>()
            .CreateEditAdvancedUserSettingsDialogWindowViewModel(Fake.Of<IDialogWindowPrompt>(), buttons, directory);
        // The three flags are compared as one array so a failure shows all three values together.
        void Check(bool enabled) =>
            Assert.Equal([enabled, enabled, enabled], [firmware.IsEnabled, panel.SampleRateSelectionIsEnabled, dialog.SampleRateSelectionIsEnabled]);
        Check(false);
        // A Connected event during a recording must not unlock anything while the recording lasts.
        device.Raise("ConnectionStatusChanged", ConnectionStatusType.Connected); // a reconnect mid-recording
        Check(false);
        details.CurrentRecordingState = RecordingState.NotInRecording;
        Check(true);

        // A firmware update reconnects the instrument before it ends.
        device.Raise("FirmwareUpdateProgressChanged", true);
        device.Raise("ConnectionStatusChanged", ConnectionStatusType.Connected);
        Check(false);
        device.Raise("FirmwareUpdateProgressChanged", false);
        Check(true);

        // One that ends with the instrument gone leaves them locked.
        device.Values["ConnectionState"] = ConnectionStatusType.Disconnected;
        device.Raise("ConnectionStatusChanged", ConnectionStatusType.Disconnected);
        device.Raise("FirmwareUpdateProgressChanged", true);
        device.Raise("FirmwareUpdateProgressChanged", false);
        Check(false);
    }

    /// <summary>
    /// Each row gives the state before the disconnect, whether the lid reads open on reconnect, and
    /// the state expected after the reconnect: a running recording resumes, a paused one stays
    /// paused, and a running one with the lid open ends lid-open.
    /// </summary>
    [Theory]
    [InlineData(RecordingState.RecordingInProgress, false, RecordingState.RecordingInProgress)]
    [InlineData(RecordingState.RecordingPaused, false, RecordingState.RecordingPaused)]
    [InlineData(RecordingState.RecordingInProgress, true, RecordingState.RecordingLidOpen)]
    public void DisconnectDuringARecordingPausesItAndReconnectResumesOnlyARunningOneWithTheLidClosed(RecordingState before, bool lidOpen, RecordingState after)
    {
        var (services, device, writer) = Build();
        // The fake returns this value for LidOpen whenever the services read it after the
        // reconnect.
        device.Values["LidOpen"] = lidOpen; // opened while the instrument was away
        var details = services.GetRequiredService<IRecordingDetails>();
        // Resolved so the connection service is built and handles ConnectionStatusChanged from the
        // fake device.
        _ = services.GetRequiredService<IConnectionService>();
        services.GetRequiredService<ITraceAnalysisTaskService>().Start(Rate_Hz);
        // Set before the handler is attached, so this change is not among the states recorded.
        details.CurrentRecordingState = before;
        var seen = new List<RecordingState>();
        // The handler can run on another thread, hence the lock around the list here and in the
        // wait below.
        details.RecordingStateChanged += (_, _) => { lock (seen) seen.Add(details.CurrentRecordingState); };

        device.Raise("ConnectionStatusChanged", ConnectionStatusType.Disconnected);

        // Exactly two changes are expected: into RecordingDisconnect, then into the row's final
        // state; the fake's ConnectAsync returns a completed task, so the reconnect succeeds at
        // once.
        WaitFor(() => { lock (seen) return seen.Count == 2; });
        Assert.Equal([RecordingState.RecordingDisconnect, after], seen);
        Assert.Contains("ConnectAsync", device.Calls);
        // The writer is resumed only in the row that ends with the recording running.
        Assert.Equal(after == RecordingState.RecordingInProgress, writer.Calls.Contains("Resume"));
        // The value was stored through the fake's setter; the indexer throws when it was never
        // set, so this also proves the flag was written at least once and ends false.
        Assert.False((bool)device.Values["ResumeRecordingOnReconnect"]!);
    }

    [Fact]
    public void AFailedDisconnectHandling_LeavesLaterConnectsPossible()
    {
        var (services, device, writer) = Build();
        var connection = services.GetRequiredService<IConnectionService>();
        services.GetRequiredService<IRecordingDetails>().CurrentRecordingState = RecordingState.RecordingInProgress;
        // A faulted task preset for PauseAsync makes the pause during disconnect handling fail.
        writer.Values["PauseAsync"] = Task.FromException(new IOException("No space left on device"));

        device.Raise("ConnectionStatusChanged", ConnectionStatusType.Disconnected);

        // Each poll starts a connect and waits for it, until one reaches the fake device; Calls is
        // locked because the fake adds to it on other threads.
        WaitFor(() => { connection.ConnectDeviceAsync().Wait(); lock (device.Calls) return device.Calls.Contains("ConnectAsync"); });
    }

    /// <summary>
    /// Every sample write throws, so the writer's failure path runs as soon as samples arrive.
    /// </summary>
    private sealed class FullDiskFile : IVcaxFile
    {
        public string GetPath() => "recording.vcax";
        public void WriteSamples(float[] samples, int count) => throw new IOException("No space left on device");
        public void Dispose() { }
    }

    [Fact]
    public async Task SampleWriter_RefusesAStartWhilePaused_AndAWriteErrorFailsTheStop()
    {
        var device = Fake.Of<IDevice>();
        // The working directory lends this file through BorrowVcaxFile, which the writer is
        // expected to use for the recording.
        var directory = Fake.Of<IRecordingWorkingDirectory>(d => d.Values["BorrowVcaxFile"] = new FullDiskFile());
        var writer = new WriteSamplesService(NullLogger<WriteSamplesService>.Instance, device,
            Fake.Of<IWorkingDirectoryService>(s => s.Values["CurrentRecordingWorkingDirectory"] = directory));
        writer.Start();
        await writer.PauseAsync();

        // The paused recording keeps its file; a second start would take another.
        Assert.Throws<InvalidOperationException>(writer.Start);

        writer.Resume();
        // One batch of a single sample, which the writer passes on to the throwing file.
        Fake.Get(device).Raise("SamplesReceived", new float[] { 1f });
        // Assert.ThrowsAsync needs this exact exception type, so the write error must come back
        // from StopAsync wrapped as an AggregateException.
        await Assert.ThrowsAsync<AggregateException>(writer.StopAsync);
    }

    [Fact]
    public void TraceTracking_AfterAReset_DoesNotSettleWhileTheBaselineMoves()
    {
        var state = new TraceAnalysisState();
        // The fake device reports Connected, so only the moving baseline can keep the tracker from
        // settling.
        var tracker = new TraceTrackingManager(state, Fake.Of<IDevice>(d => d.Values["ConnectionState"] = ConnectionStatusType.Connected));
        int rescales = 0;
        tracker.RescaleRequired += (_, _) => Interlocked.Increment(ref rescales);

        tracker.ResetTracking();
        // Twenty updates about 25 ms apart raise the baseline from 0 to 19 nA, a steady climb of
        // about half a second.
        for (int i = 0; i < 20; i++)
        {
            state.UpdateTraceState(new TraceState { BaselineSignal_nA = i });
            Thread.Sleep(25);
        }

        Assert.False(tracker.IsSettled);
        Assert.Equal(0, rescales);
    }
}
