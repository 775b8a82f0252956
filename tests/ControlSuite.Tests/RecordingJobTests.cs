/*
 * Drives the running program through its view models, services and the instrument, and checks what
 * a recording leaves on disk. RecordingJobTests shares one ProgramFixture across its tests. Its
 * constructor sets the lid closed, normal dips, a 100 mV target and a fresh output folder. Dispose
 * cancels any recording still running and deletes that folder. Its helpers click banner commands
 * and then poll the recording state with WaitFor. RecordingControlTests and the
 * cancel-confirmation test run real windows on the headless UI thread and pump its dispatcher.
 * InstrumentReconnectTests give Device fake routers that are also their own factory, so the test
 * can count how often the port is closed.
 */
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Windows.Input;
using ControlSuiteApplication.ViewModels;
using ControlSuiteApplication.ViewModels.Blockades;
using ControlSuiteApplication.ViewModels.UserControls;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.Events;
using ControlSuiteDomain.Services.Events;
using ControlSuiteDomain.Services.Users;
using ControlSuiteDomain.ValueObjects;
using ControlSuiteInfrastructure.DataStructures;
using ControlSuiteInfrastructure.Services.DeviceComms;
using ControlSuiteInfrastructure.Services.Directories;
using DraroBex;
using DraroBex.Views;
using DraroBex.Views.TemplatedControls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace ControlSuite.Tests;

/// <summary>
/// The recording and blockade jobs, run in the program as the startup routine builds it, with the
/// instrument stand-in at 100 mV streaming dips. Each test starts and ends with no recording.
/// </summary>
public class RecordingJobTests : IClassFixture<ProgramFixture>, IDisposable
{
    /// <summary>
    /// One fixture instance serves every test in the class, so instrument, device and settings
    /// changes carry over from test to test unless they are undone.
    /// </summary>
    private readonly ProgramFixture _program;
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test writes into its own empty
    /// temp folder, which Dispose removes.
    /// </summary>
    private readonly string _output = Directory.CreateTempSubdirectory("recordings-").FullName;

    private IServiceProvider Services => _program.Services;
    /// <summary>
    /// Resolved from the container on every access. The casts on the next lines assume the concrete
    /// view model types behind these interfaces.
    /// </summary>
    private MainWindowViewModel Main => Services.GetRequiredService<MainWindowViewModel>();
    private TopBannerViewModel Banner => (TopBannerViewModel)Main.TopBannerViewModel;
    private RecordingDetailsViewModel Form => (RecordingDetailsViewModel)Main.RecordingDetailsViewModel;
    private IRecordingDetails Details => Services.GetRequiredService<IRecordingDetails>();
    private TraceAnalysisState Analysis => Services.GetRequiredService<TraceAnalysisState>();
    private IWorkingDirectoryService WorkingDirectory => Services.GetRequiredService<IWorkingDirectoryService>();
    /// <summary>
    /// Read live on every access, so the WaitFor lambdas see each state change as it happens.
    /// </summary>
    private RecordingState State => Details.CurrentRecordingState;

    public RecordingJobTests(ProgramFixture program)
    {
        _program = program;
        // Lid and dip settings are set back on every test, because the lid and blockade-rate tests
        // change them.
        program.Instrument.Send("lid close");
        program.Instrument.Send("dips normal");
        var controls = (DeviceControlsViewModel)Main.DeviceControlsViewModel;
        // The voltage is applied only when it differs, so most tests skip the command and its wait
        // of up to 15 seconds.
        if (program.Device.DeviceSettings.TargetVoltage_mV != 100)
        {
            controls.StagedVoltageViewModel.EnteredValue = "100";
            // Applied on the UI thread, as the button does; the command's end is heard there.
            TestProgram.Session.Dispatch(async () =>
            {
                // NextEnd is taken before the click so that this command's end cannot be missed.
                // Reversing the two lines could leave the wait with nothing to hear.
                Task applied = ProgramFixture.NextEnd(controls.ApplyDeviceSettingsButtonViewModel.ClickAction!);
                Click(controls.ApplyDeviceSettingsButtonViewModel.ClickAction!);
                // If the command has not ended within 15 seconds, the awaited task faults and the
                // constructor's Wait throws, which fails the test.
                await applied.WaitAsync(TimeSpan.FromSeconds(15));
                return true;
            }, CancellationToken.None).Wait();
            Assert.Equal(100, program.Device.DeviceSettings.TargetVoltage_mV);
        }
        // Archives go to the investigation's subfolder under this path. Several tests look for
        // them in _output combined with the investigation name.
        Details.OutputDirectoryPath = _output;
    }

    public void Dispose()
    {
        // A test that failed half-way leaves no recording behind for the next one.
        if (State != RecordingState.NotInRecording)
        {
            // With ConfirmCancel true, the test window manager answers the cancel prompt with yes.
            // Left false, the click would keep the recording, as the Cancel test shows.
            _program.WindowManager.ConfirmCancel = true;
            // A test that stopped with the lid open gets it closed first, and the cancel button is
            // waited on until it becomes enabled.
            _program.Instrument.Send("lid close");
            WaitFor(() => Banner.CancelRecordingButtonViewModel.IsEnabled);
            Click(Banner.CancelRecordingButtonViewModel.ClickAction);
            WaitFor(() => State == RecordingState.NotInRecording);
        }
        // Deleted last, after any recording has ended. The true argument also removes the archives
        // and extracted files inside.
        Directory.Delete(_output, true);
    }

    /// <summary>
    /// Execute runs the command whatever its enabled state. Tests therefore wait on IsEnabled
    /// themselves wherever the real button would still be greyed out.
    /// </summary>
    private static void Click(ICommand command) => command.Execute(null);
    private static void WaitFor(Func<bool> condition, double seconds = 15) => ProgramFixture.WaitFor(condition, seconds);

    /// <summary>
    /// Fills a valid Sample form: investigation, sample id "sample1", nanopore id "chipA" and
    /// dilution 10, which is greater than 0. The sample type is picked first, before the values.
    /// </summary>
    private void FillDetails(string investigation)
    {
        Form.RecordingTypeSliderViewModel.SampleButtonClick.Execute(null);
        Form.InvestigationNameViewModel.TextBoxText = investigation;
        Form.SampleIdViewModel.TextBoxText = "sample1";
        Form.NanoporeIdViewModel.TextBoxText = "chipA";
        Form.DilutionViewModel.NumericValue = 10;
    }

    private void StartRecording(string investigation)
    {
        FillDetails(investigation);
        // The start button may not be enabled yet just after the form changes, so the test waits
        // before clicking.
        WaitFor(() => Banner.StartStopButtonViewModel.IsEnabled);
        Click(Banner.StartStopButtonViewModel.ClickAction);
        WaitFor(() => State == RecordingState.RecordingInProgress);
    }

    private void StopRecording()
    {
        // The same command both starts and stops. This returns once the state is NotInRecording,
        // which the stop test shows comes after the archive is saved and the working folder
        // removed.
        Click(Banner.StartStopButtonViewModel.ClickAction);
        WaitFor(() => State == RecordingState.NotInRecording);
    }

    private static int ArchiveTool(params string[] args)
    {
        // Standard output is redirected and read to its end before WaitForExit. That way a full
        // pipe cannot hold the tool while the test waits for it.
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        // The tool's DLL, found beside the test binaries, goes first, followed by the caller's
        // arguments. Each one goes into ArgumentList as its own entry, so a path with spaces stays
        // whole.
        foreach (var arg in (string[])[Path.Combine(AppContext.BaseDirectory, "IdfsArchiveManager.dll"), .. args])
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return process.ExitCode;
    }

    [Fact]
    public void DetailsForm_ShowsEachProblem_CountsThemOnARefusedStart_AndLocksWhileRecording()
    {
        FillDetails("");
        Form.SampleIdViewModel.TextBoxText = "run.1";
        Form.DilutionViewModel.NumericValue = null;
        // The count is taken before the click, because a refused start raises it by exactly one.
        int failures = Form.ValidationFailureCount;

        Click(Banner.StartStopButtonViewModel.ClickAction);
        WaitFor(() => Form.ValidationFailureCount == failures + 1);
        Assert.Equal(RecordingState.NotInRecording, State);
        Assert.Equal("3 fields need attention before this run can start.", Form.ValidationMessage);
        Assert.True(Form.IsValidationVisible);
        Assert.True(Form.InvestigationNameViewModel.IsValidationVisible);
        Assert.Equal("Enter a Dilution greater than 0 to start recording", Form.DilutionViewModel.ValidationMessage);
        Assert.False(Form.NanoporeIdViewModel.IsValidationVisible);

        // Calibration asks for particle size and concentration too.
        FillDetails("inv1");
        // The sample fields are valid again after the refill, so switching to Calibration leaves
        // only the two new fields empty, hence "2 fields".
        Form.RecordingTypeSliderViewModel.CalibrationButtonClick.Execute(null);
        Assert.Equal("2 fields need attention before this run can start.", Form.ValidationMessage);
        Form.ParticleSizeViewModel.NumericValue = 100;
        Form.ConcentrationViewModel.NumericValue = 1.5e9m;
        // Once both calibration values are set, the validation banner hides on its own, without
        // another start attempt.
        Assert.False(Form.IsValidationVisible);

        WaitFor(() => Banner.StartStopButtonViewModel.IsEnabled);
        Click(Banner.StartStopButtonViewModel.ClickAction);
        WaitFor(() => State == RecordingState.RecordingInProgress);
        Assert.True(Form.IsRecordingInProgress);
        Assert.All(new IRecordingDetailsFieldViewModel[] { Form.InvestigationNameViewModel, Form.SampleIdViewModel, Form.NanoporeIdViewModel, Form.DilutionViewModel,
            Form.ParticleSizeViewModel, Form.ConcentrationViewModel }, field => Assert.False(field.IsEnabled));
        Assert.False(Form.ElectrolyteTypeViewModel.ElectrolyteTypeComboBoxViewModel.IsEnabled);
        Assert.False(Form.RecordingTypeSliderViewModel.IsEnabled);
        StopRecording();
        Assert.True(Form.InvestigationNameViewModel.IsEnabled);
    }

    [Fact]
    public async Task ElectrolyteTypes_AddRenameSelectAndDelete_AreKeptInTheUserSettings()
    {
        var combo = (ElectrolyteTypeComboBoxViewModel)((ElectrolyteTypeViewModel)Form.ElectrolyteTypeViewModel).ElectrolyteTypeComboBoxViewModel;
        var settings = Services.GetRequiredService<IUserSettingsRepository>();
        // Saved reads the repository by blocking on .Result, while Shown reads the combo's items.
        // The test compares the two to show the list and the settings agree.
        string[] Saved() => settings.GetUserSettingsAsync().Result.ElectrolyteTypes.ToArray();
        string[] Shown() => combo.ElectrolyteTypes.Select(item => item.Name).ToArray();
        // The expected arrays below assume the saved list starts with exactly this one entry.
        string first = Saved()[0];

        // AddCommand opens the add box before a name is set. The name "  KCl 1M " is then saved
        // trimmed, as "KCl 1M".
        combo.AddCommand();
        combo.NewElectrolyteTypeName = "  KCl 1M ";
        await combo.AddItem();
        Assert.Equal([first, "KCl 1M"], Saved());
        Assert.Equal(Saved(), Shown());

        combo.NewElectrolyteTypeName = "KCl 1M"; // a duplicate is refused
        await combo.AddItem();
        Assert.Equal([first, "KCl 1M"], Saved());

        var added = combo.ElectrolyteTypes[1];
        // A rename needs EditCommand first, then the new name, then SaveName.
        added.EditCommand();
        added.NewElectrolyteTypeName = "NaCl 150mM";
        await added.SaveName();
        Assert.Equal([first, "NaCl 150mM"], Shown());

        combo.SelectedElectrolyteType = combo.ElectrolyteTypes[1];
        // The selection reaches the settings asynchronously, so the test polls for it before
        // checking the recording details.
        WaitFor(() => settings.GetUserSettingsAsync().Result.SelectedElectrolyteType == "NaCl 150mM");
        Assert.Equal("NaCl 150mM", Details.SelectedElectrolyteType);

        // The selected type renamed stays selected.
        combo.ElectrolyteTypes[1].NewElectrolyteTypeName = "NaCl 100mM";
        await combo.ElectrolyteTypes[1].SaveName();
        Assert.Equal(["NaCl 100mM", "NaCl 100mM"], [combo.SelectedElectrolyteType.Name, Details.SelectedElectrolyteType]);
        Assert.Equal("NaCl 100mM", settings.GetUserSettingsAsync().Result.SelectedElectrolyteType);

        // Deletion is asynchronous. Once only one entry is left, the selection has fallen back to
        // the first type.
        Click(combo.ElectrolyteTypes[1].DeleteItemCommand.ClickAction!);
        WaitFor(() => Saved().Length == 1);
        Assert.Equal([first], Shown());
        Assert.Equal(first, combo.SelectedElectrolyteType.Name);
    }

    [Fact]
    public void StartRecording_RunsTheClock_AndWritesTheWorkingFiles()
    {
        StartRecording("start");

        var folder = WorkingDirectory.CurrentRecordingWorkingDirectory!.Path;
        // The extensions are sorted ordinally before comparing, so the working folder holds
        // exactly one .idf2, one .vcax and one .xml file, whatever their listing order.
        Assert.Equal(new[] { ".idf2", ".vcax", ".xml" }, Directory.GetFiles(folder).Select(Path.GetExtension).Order());
        string vcax = Directory.GetFiles(folder, "*.vcax").Single();
        // The size is taken before the clock wait. By the time "00:02" shows, the .vcax file must
        // have grown.
        long size = new FileInfo(vcax).Length;
        var clock = (RunTimeDeviceControlViewModel)Banner.RunTimeViewModel;
        WaitFor(() => clock.Value == "00:02");
        Assert.True(clock.IsActive);
        Assert.True(new FileInfo(vcax).Length > size);
        // The output directory is the configured path plus the investigation name, here
        // _output/start.
        Assert.Equal(Path.Combine(_output, "start"), Services.GetRequiredService<IOutputDirectoryService>().CurrentOutputDirectory.Path);
        StopRecording();
    }

    [Fact]
    public void PauseAndResume_StopAndRestartWritingAndTheBlockadePlots()
    {
        StartRecording("pause");
        var countPlot = Main.BlockadeCountPlotViewModel;
        int points = 0;
        // The handler may run off the test thread. Interlocked keeps the count exact while WaitFor
        // reads it.
        countPlot.BlockadeAdded += (_, _) => Interlocked.Increment(ref points);
        WaitFor(() => points > 0);

        Click(Banner.PauseResumeButtonViewModel.ClickAction);
        WaitFor(() => State == RecordingState.RecordingPaused);
        Assert.False(((PauseResumeButtonViewModel)Banner.PauseResumeButtonViewModel).IsPauseAction);
        string vcax = Directory.GetFiles(WorkingDirectory.CurrentRecordingWorkingDirectory!.Path, "*.vcax").Single();
        // 300 ms lets writes already under way finish before the snapshot. The next second must
        // then add neither bytes nor plotted points.
        Thread.Sleep(300);
        (long size, int plotted) = (new FileInfo(vcax).Length, points);
        Thread.Sleep(1000);
        Assert.Equal(size, new FileInfo(vcax).Length);
        Assert.Equal(plotted, points);

        // The test waits until the button is enabled again before resuming.
        WaitFor(() => Banner.PauseResumeButtonViewModel.IsEnabled);
        Click(Banner.PauseResumeButtonViewModel.ClickAction);
        WaitFor(() => State == RecordingState.RecordingInProgress);
        // After resume, both the file and the plot must grow past the snapshot.
        WaitFor(() => points > plotted && new FileInfo(vcax).Length > size);

        // Stopped while paused, the plots run on.
        Click(Banner.PauseResumeButtonViewModel.ClickAction);
        WaitFor(() => State == RecordingState.RecordingPaused);
        StopRecording();
        // After the stop, new points still arrive, so the plots follow the live stream and not the
        // recording.
        plotted = points;
        WaitFor(() => points > plotted);
    }

    [Fact]
    public void StopAndSave_PutsTheArchiveInTheInvestigationFolder_AndRemovesTheWorkingFolder()
    {
        StartRecording("stop");
        // Captured while recording, because the property refers to the current recording and the
        // folder is gone after the stop.
        var folder = WorkingDirectory.CurrentRecordingWorkingDirectory!.Path;
        // Half a second of samples, so that the extracted .vcax below is not empty.
        Thread.Sleep(500);
        StopRecording();

        Assert.False(Directory.Exists(folder));
        // Single requires exactly one archive in the investigation folder.
        string archive = Directory.GetFiles(Path.Combine(_output, "stop"), "*.idf2").Single();
        string extracted = Directory.CreateDirectory(Path.Combine(_output, "extracted")).FullName;
        // Exit code 0 from the extract command. The extracted files are named after the archive's
        // base name.
        Assert.Equal(0, ArchiveTool("extract", archive, extracted));
        string name = Path.GetFileNameWithoutExtension(archive);
        Assert.True(new FileInfo(Path.Combine(extracted, name + ".vcax")).Length > 0);
        // The details XML carries the investigation name in SrExperiment.
        Assert.Contains("<SrExperiment>stop</SrExperiment>", File.ReadAllText(Path.Combine(extracted, name + "_details.xml")));
    }

    [Fact]
    public void Cancel_AskedNo_KeepsRecording_AskedYes_DiscardsIt()
    {
        StartRecording("cancel");
        var folder = WorkingDirectory.CurrentRecordingWorkingDirectory!.Path;

        // With the prompt answered no, 500 ms gives any stop a chance to show before the state is
        // checked unchanged.
        _program.WindowManager.ConfirmCancel = false;
        Click(Banner.CancelRecordingButtonViewModel.ClickAction);
        Thread.Sleep(500);
        Assert.Equal(RecordingState.RecordingInProgress, State);

        _program.WindowManager.ConfirmCancel = true;
        Click(Banner.CancelRecordingButtonViewModel.ClickAction);
        WaitFor(() => State == RecordingState.NotInRecording);
        Assert.False(Directory.Exists(folder));
        // Searched recursively: a cancelled recording leaves no archive anywhere under the output
        // folder.
        Assert.Empty(Directory.GetFiles(_output, "*.idf2", SearchOption.AllDirectories));
    }

    [Fact]
    public Task CancelConfirmation_AfterYesWithDontAskAgain_IsNotAskedAgain_AfterNoItIs() => TestProgram.Session.Dispatch(async () =>
    {
        // A real WindowManager on the UI thread, separate from the fixture's, so a real
        // confirmation window opens.
        var windowManager = new WindowManager();
        windowManager.OpenMainWindow(_program.Services);
        Window main = windowManager.MainWindow!;
        // The box ticked and then No remembers nothing; ticked and then Yes is remembered.
        foreach (bool yes in new[] { false, true })
        {
            // Asking opens the dialog, and RunJobs lets it show before it is looked up among the
            // main window's owned windows.
            Task<bool> asked = windowManager.ConfirmCancelRecordingAsync();
            Dispatcher.UIThread.RunJobs();
            var dialog = main.OwnedWindows.OfType<CancelRecordingConfirmationWindow>().Single();
            var viewModel = (CancelRecordingConfirmationViewModel)dialog.DataContext!;
            InstrumentJobTests.Click(dialog, dialog.GetVisualDescendants().OfType<CheckBox>().Single());
            // Yes or No is picked by matching the button's DataContext to the view model's
            // YesButton or NoButton.
            InstrumentJobTests.Click(dialog, dialog.GetVisualDescendants().OfType<BrirorexTextButton>().Single(b => b.DataContext == (yes ? viewModel.YesButton : viewModel.NoButton)));
            Assert.Equal(yes, await asked);
        }

        // After the ticked Yes, the third ask opens no window and answers true at once.
        Task<bool> next = windowManager.ConfirmCancelRecordingAsync();
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(main.OwnedWindows);
        Assert.True(await next);
        main.Close();
        return true;
    }, CancellationToken.None);

    [Fact]
    public void LidOpened_PausesTheRecording_AndOnceClosedItCanBeResumed()
    {
        StartRecording("lid");
        _program.Instrument.Send("lid open");
        // While the lid is open, pause and resume are unavailable.
        WaitFor(() => State == RecordingState.RecordingLidOpen);
        Assert.False(Banner.PauseResumeButtonViewModel.IsEnabled);

        _program.Instrument.Send("lid close");
        // Closing the lid leaves the recording paused. It does not resume until the button is
        // clicked.
        WaitFor(() => State == RecordingState.RecordingPaused);
        WaitFor(() => Banner.PauseResumeButtonViewModel.IsEnabled);
        Click(Banner.PauseResumeButtonViewModel.ClickAction);
        WaitFor(() => State == RecordingState.RecordingInProgress);
        StopRecording();
    }

    [Fact]
    public void InstrumentLost_PausesTheRecording_AndItResumesOnReconnect()
    {
        StartRecording("lost");
        _program.Instrument.Send("unplug");
        WaitFor(() => State == RecordingState.RecordingDisconnect);
        // The session timer must stand still while the instrument is gone: after 500 ms the
        // elapsed time is the same.
        var elapsed = Details.CurrentSessionTimer.ElapsedTime;
        Thread.Sleep(500);
        Assert.Equal(elapsed, Details.CurrentSessionTimer.ElapsedTime);

        _program.Instrument.Send("plug");
        // Reconnection is given 30 seconds, twice the usual wait.
        WaitFor(() => State == RecordingState.RecordingInProgress, 30);
        // Waits until samples flow again after the reconnect, before the recording is stopped.
        _program.WaitUntilSampling();
        StopRecording();
    }

    [Fact]
    public void MaxRecordingDuration_StopsAndSavesByItself()
    {
        StartRecording("maxdur");
        var folder = WorkingDirectory.CurrentRecordingWorkingDirectory!.Path;

        // The assertions follow with no wait, so the test expects publishing to complete the stop
        // and save before the call returns.
        Services.GetRequiredService<IDomainEventPublisher>().PublishEvent(new MaxRecordingDurationElapsedEvent());

        Assert.Equal(RecordingState.NotInRecording, State);
        Assert.False(Directory.Exists(folder));
        Assert.Single(Directory.GetFiles(Path.Combine(_output, "maxdur"), "*.idf2"));
        Assert.Equal("Start Recording", Banner.StartStopButtonViewModel.ButtonText);
        // Shows the stop also resets the banner, so a new recording can start at once.
        StartRecording("maxdur2"); // the next recording starts again
        StopRecording();
    }

    [Fact]
    public async Task RecordingOfAKilledProgram_IsRecoveredAtTheNextStart_Once()
    {
        StartRecording("killed");
        // Pausing keeps the working files in place while the recording is still open.
        Click(Banner.PauseResumeButtonViewModel.ClickAction); // its files stay as a killed program leaves them
        WaitFor(() => State == RecordingState.RecordingPaused);
        var settings = Services.GetRequiredService<IUserSettingsRepository>();
        var saved = await settings.GetUserSettingsAsync();
        // The output path is saved in the settings so that a later start puts the recovered
        // archive under _output.
        saved.CurrentOutputDirectoryPath = _output;
        await settings.UpdateUserSettingsAsync(saved);

        // The next starts find no instrument, so they leave the stand-in to the running program.
        string ports = Environment.GetEnvironmentVariable("WMI_WIN32_SERIALPORT_FILE")!;
        // The variable is pointed at a file that does not exist. It is restored in finally
        // whatever happens.
        Environment.SetEnvironmentVariable("WMI_WIN32_SERIALPORT_FILE", Path.Combine(_output, "none.txt"));
        try
        {
            foreach (bool recovers in new[] { true, false })
            {
                var windowManager = new TestWindowManager();
                // Each round starts the program and ends it at once. Recovery, if any, happens
                // during the start.
                await TestProgram.EndAsync(await TestProgram.StartAsync(windowManager));
                string recovered = Path.Combine(_output, "Recovered Recordings");
                // The first start reports the recovered folder and the second reports nothing.
                // Still exactly one recovered archive exists after both, so it is not recovered
                // twice.
                Assert.Equal(recovers ? [recovered] : [], windowManager.RecoveredRecordings);
                Assert.Single(Directory.GetFiles(recovered, "killed_*_recovered.idf2"));
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("WMI_WIN32_SERIALPORT_FILE", ports);
        }
    }

    [Fact]
    public void LiveBlockades_FillTheDetailsAndPlots_AndATooHighRateWarnsAndRefusesStart()
    {
        // Runs with no recording: the blockade counts, rates and plots update from the live stream
        // alone.
        var blockades = (BlockadeDetailsViewModel)Main.BlockadeDetailsViewModel;
        var warning = (BlockadeRateWarningViewModel)Main.BlockadeRateWarningViewModel;
        int counted = 0, fwhm = 0, magnitudes = 0;
        Main.BlockadeCountPlotViewModel.BlockadeAdded += (_, _) => Interlocked.Increment(ref counted);
        Main.BlockadeFwhmHistogramViewModel.FwhmPointAdded += (_, _) => Interlocked.Increment(ref fwhm);
        Main.BlockadeMagnitudePlotViewModel.BlockadeMagnitudePointAdded += (_, _) => Interlocked.Increment(ref magnitudes);
        WaitFor(() => counted > 5 && fwhm > 5 && magnitudes > 5);
        // The count and rate must parse as integers, so these fields hold plain numbers while the
        // rate is normal.
        Assert.True(int.Parse(blockades.LiveBlockadeCountViewModel.Value) > 5);
        Assert.True(int.Parse(blockades.LiveBlockadeRateViewModel.Value) > 0);
        Assert.False(warning.IsBlockadeRateTooHigh);

        // The details are valid, so the only thing that can refuse the start below is the blockade
        // rate.
        FillDetails("toohigh");
        _program.Instrument.Send("dips high");
        try
        {
            WaitFor(() => warning.IsBlockadeRateTooHigh, 30);
            // While the rate is too high, the rate field reads "N/A" and the start button is
            // disabled.
            Assert.Equal("N/A", blockades.LiveBlockadeRateViewModel.Value);
            Assert.False(Banner.StartStopButtonViewModel.IsEnabled);
            // The command runs even though the button is disabled, which shows the command itself
            // refuses to start.
            Click(Banner.StartStopButtonViewModel.ClickAction);
            Thread.Sleep(300);
            Assert.Equal(RecordingState.NotInRecording, State);
        }
        finally
        {
            // Normal dips are restored in finally, and the test waits until the warning clears, so
            // the next test starts without it.
            _program.Instrument.Send("dips normal");
        }
        WaitFor(() => !warning.IsBlockadeRateTooHigh, 30);
    }

    [Fact]
    public void ResetPlots_ClearsTheBlockadePlotsAndCounts()
    {
        StartRecording("reset");
        var blockades = (BlockadeDetailsViewModel)Main.BlockadeDetailsViewModel;
        int resets = 0;
        Main.BlockadeCountPlotViewModel.ResetRequested += (_, _) => Interlocked.Increment(ref resets);
        Main.BlockadeFwhmHistogramViewModel.ResetRequested += (_, _) => Interlocked.Increment(ref resets);
        Main.BlockadeMagnitudePlotViewModel.ResetRequested += (_, _) => Interlocked.Increment(ref resets);
        // More than 10 blockades before the reset, so the "< 10" checks afterwards show the counts
        // dropped.
        WaitFor(() => Analysis.Blockades.Count > 10);

        Click(Banner.ResetPlotsButtonViewModel.ClickAction);
        // All three plots raise ResetRequested before Click returns. The counts are checked
        // against 10, not zero, because new blockades keep arriving.
        Assert.Equal(3, resets);
        Assert.True(Analysis.Blockades.Count < 10);
        Assert.True(int.Parse(blockades.LiveBlockadeCountViewModel.Value) < 10);
        StopRecording();
    }
}

/// <summary>
/// The recording panel's controls in the main window under Avalonia.Headless, started as App starts
/// the program (no instrument listed).
/// </summary>
public class RecordingControlTests
{
    private static void Pump(Func<bool> done)
    {
        // Runs pending UI jobs every 20 ms until the condition holds or 10 seconds pass. The final
        // assert fails the test if it never held.
        var stopwatch = Stopwatch.StartNew();
        while (!done() && stopwatch.Elapsed < TimeSpan.FromSeconds(10))
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }
        Assert.True(done());
    }

    [Fact]
    public Task RecordingPanel_FocusesTheFirstInvalidField_AddsElectrolyteTypes_AndTellsOfARecoveredRecording() => TestProgram.Session.Dispatch<bool>(async () =>
    {
        var windowManager = new WindowManager();
        ServiceProvider container = await TestProgram.StartAsync(windowManager);
        // The recovered-recording message is asked for before the main window exists. It then
        // shows as a MessageWindow owned by the main window once that opens.
        windowManager.OpenRecordingRecoveredWindow("/recovered"); // as the startup routine does, before the main window opens
        Dispatcher.UIThread.RunJobs();
        windowManager.OpenMainWindow(container);
        Window window = windowManager.MainWindow!;
        Pump(() => window.OwnedWindows.OfType<MessageWindow>().Any());
        window.OwnedWindows.Single().Close();

        var form = (RecordingDetailsViewModel)container.GetRequiredService<MainWindowViewModel>().RecordingDetailsViewModel;
        form.InvestigationNameViewModel.TextBoxText = "inv1";
        var topBanner = (TopBannerViewModel)container.GetRequiredService<MainWindowViewModel>().TopBannerViewModel;
        // The investigation name is set and the other fields are empty, so the refused start
        // focuses the sample id, the first field still invalid.
        topBanner.StartStopButtonViewModel.ClickAction.Execute(null); // refused: the details are not valid
        Pump(() => window.FocusManager!.GetFocusedElement() is TextBox { DataContext: var field } && field == form.SampleIdViewModel);

        var combo = window.GetVisualDescendants().OfType<ElectrolyteTypeComboBox>().Single();
        // The add button is the only Button among the combo's siblings in its DockPanel.
        InstrumentJobTests.Click(window, ((DockPanel)combo.Parent!).Children.OfType<Button>().Single());
        Pump(() => window.FocusManager!.GetFocusedElement() is TextBox { IsVisible: true, Watermark: "Enter Electrolyte Name" });
        // Text typed into the focused box and then Enter adds the type, which reaches the settings
        // asynchronously and is polled for.
        window.KeyTextInput("KCl 1M");
        window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        var settings = container.GetRequiredService<IUserSettingsRepository>();
        Pump(() => settings.GetUserSettingsAsync().Result.ElectrolyteTypes.Contains("KCl 1M"));
        Assert.Contains("KCl 1M", ((IEnumerable<ElectrolyteTypeComboBoxItemViewModel>)combo.ItemsSource!).Select(item => item.Name));

        window.Close();
        // The window is closed before the program is ended.
        await TestProgram.EndAsync(container);
        return true;
    }, CancellationToken.None);
}

/// <summary>The instrument link's error path that decides whether a lost instrument comes back.</summary>
public class InstrumentReconnectTests
{
    /// <summary>
    /// Every command times out, so ConnectAsync fails. The class returns itself as the router, so
    /// Device works on this very instance and Disposed shows whether it was closed.
    /// </summary>
    private sealed class SilentRouter : IPacketRouter, IPacketRouterFactory
    {
        public bool Disposed;
        public event EventHandler<SamplePacket>? SamplePacketReceived { add { } remove { } }
        public event EventHandler? SamplePacketTimeoutElapsed { add { } remove { } }
        public event EventHandler? PortDisconnected { add { } remove { } }
        public Task<byte[]> SendCommandAsync(CommandPacket packet) => throw new TimeoutException($"Sent {packet.Command} and got no response");
        public IPacketRouter CreatePacketRouter() => this;
        public void Dispose() => Disposed = true;
    }

    /// <summary>Reports its port lost while a disconnect is taking its handlers off it.</summary>
    private sealed class LostWhileDisconnectingRouter : IPacketRouter, IPacketRouterFactory
    {
        /// <summary>
        /// add keeps only the latest handler and remove never clears it, so the handler can still
        /// be called while the disconnect takes the others off.
        /// </summary>
        private EventHandler? _portDisconnected;
        /// <summary>
        /// Makes the port report itself lost only on the first SamplePacketReceived removal.
        /// </summary>
        private bool _lost;
        /// <summary>
        /// Counted with Interlocked, since Dispose may come from the raising thread as well as from
        /// the disconnect.
        /// </summary>
        public int Disposals;
        public event EventHandler<SamplePacket>? SamplePacketReceived
        {
            add { }
            remove
            {
                if (_lost) return;
                _lost = true;
                // On a thread of its own, as the router's read loop raises it.
                var readLoop = new Thread(() => _portDisconnected!(this, EventArgs.Empty));
                readLoop.Start();
                // The join is bounded at 500 ms, so the removal returns even if the handler is
                // held up by the disconnect in progress.
                readLoop.Join(500);
            }
        }
        public event EventHandler? SamplePacketTimeoutElapsed { add { } remove { } }
        public event EventHandler? PortDisconnected { add => _portDisconnected = value; remove { } }
        /// <summary>
        /// Every command gets the same fixed reply, enough for ConnectAsync in the test below to
        /// complete.
        /// </summary>
        public Task<byte[]> SendCommandAsync(CommandPacket packet) => Task.FromResult(new byte[] { 3, 0 });
        public IPacketRouter CreatePacketRouter() => this;
        public void Dispose() => Interlocked.Increment(ref Disposals);
    }

    [Fact]
    public async Task APortLostDuringADisconnect_IsClosedOnce_AndTheDisconnectEnds()
    {
        var router = new LostWhileDisconnectingRouter();
        var device = new Device(router, new CommandPacketFactory(), null!, NullLogger<Device>.Instance);
        await device.ConnectAsync();

        await device.DisconnectAsync();

        // The port lost during the disconnect and the disconnect itself must close the port only
        // once, and the device must end up Disconnected.
        Assert.Equal((1, ConnectionStatusType.Disconnected), (router.Disposals, device.ConnectionState));
    }

    [Fact]
    public async Task AConnectThatGetsNoReply_HasItsPortClosedByTheDisconnectBeforeTheRetry()
    {
        var router = new SilentRouter();
        var device = new Device(router, new CommandPacketFactory(), null!, NullLogger<Device>.Instance);

        // The TimeoutException from SendCommandAsync comes out of ConnectAsync, and
        // DisconnectAsync is then still expected to close the port.
        await Assert.ThrowsAsync<TimeoutException>(device.ConnectAsync);
        await device.DisconnectAsync();

        // Left open, the port's reader would take the replies meant for the next attempt.
        Assert.True(router.Disposed);
    }
}
