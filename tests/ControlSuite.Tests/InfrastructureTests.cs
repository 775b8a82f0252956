using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Services;
using ControlSuiteDomain.Services.Events;
using ControlSuiteDomain.Services.Recordings;
using ControlSuiteDomain.Services.Users;
using ControlSuiteInfrastructure.Services.DeviceComms;
using ControlSuiteInfrastructure.Services.Directories;
using ControlSuiteInfrastructure.Services.FirmwareUpdates;
using ControlSuiteInfrastructure.Services.Repositories;
using Microsoft.Extensions.DependencyInjection;
using RpsCommon.Idfs.Archive.ArchiveManager;
using RpsCommon.Idfs.FSManagement;
using RpsCommon.Idfs.RecordingDetails;
using RpsCommon.Idfs.Vcax;
using System.IO.Abstractions;

namespace ControlSuite.Tests;

// The settings file lives under ApplicationData, which .NET takes from XDG_CONFIG_HOME on Linux, and
// working folders under the temp folder (TMPDIR); the tests point both into one temp folder, so they
// must not run alongside others.
[CollectionDefinition(nameof(InfrastructureTests), DisableParallelization = true)]
public class InfrastructureCollection { }

// User settings, recording working directory, save and recovery (005) as the program joins them.
[Collection(nameof(InfrastructureTests))]
public class InfrastructureTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("infra-tests").FullName;
    private readonly string? _oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private readonly string? _oldTemp = Environment.GetEnvironmentVariable("TMPDIR");
    private readonly string _outputPath;

    private class TestPcsInfo : IPCSInfo
    {
        public string ShortPcsVersion => "1.2.3";
        public string LongPcsVersion => "1.2.3-4-gabc123";
    }

    public InfrastructureTests()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(_root, "config")).FullName);
        Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(_root, "tmp")).FullName);
        _outputPath = Path.Combine(_root, "out");
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfigHome);
        Environment.SetEnvironmentVariable("TMPDIR", _oldTemp);
        Directory.Delete(_root, true);
    }

    // One program session: the settings file made on first use as StartupAction does, then the
    // registrations of ServiceRegister that the recording files need.
    private static ServiceProvider _startSession()
    {
        var paths = new ControlSuitePathsService();
        if (!new UserSettingsRepository(paths).UserSettingsExists)
        {
            new UserSettingsFactory(paths).CreateDefaultUserSettingsAsync().Wait();
        }
        return new ServiceCollection()
            .AddLogging()
            .AddSingleton<IDevice, Device>()
            .AddSingleton<IRecordingDetails, RecordingDetails>()
            .AddSingleton<IRecordingDetailsValidityChecker, RecordingDetailsValidityChecker>()
            .AddSingleton<IRecordingMetadataService, RecordingMetadataService>()
            .AddSingleton<IDomainEventPublisher, DomainEventPublisher>()
            .AddSingleton<IPCSInfo, TestPcsInfo>()
            .AddSingleton<ITraceAnalysisSessionTimer, TraceAnalysisSessionTimer>()
            .AddSingleton<IStm32ProgrammerServiceManager, Stm32ProgrammerServiceManager>()
            .AddSingleton<IPacketRouterFactory, WindowsPacketRouterFactory>()
            .AddSingleton<ICommandPacketFactory, CommandPacketFactory>()
            .AddSingleton<IRecordingDetailsCreatorFactory, Gen2RecordingDetailsFactory>()
            .AddSingleton<IArchiveFileManager, IdfsArchiveFileManager>()
            .AddSingleton<IArchiveFileFactory, ArchiveFileFactory>()
            .AddSingleton<IVcaxFileFactory, VcaxFileFactory>()
            .AddSingleton<IFileSystem, FileSystem>()
            .AddSingleton<IControlSuitePathsService, ControlSuitePathsService>()
            .AddSingleton<IUserSettingsRepository, UserSettingsRepository>()
            .AddSingleton<IWorkingDirectoryService, WorkingDirectoryService>()
            .AddSingleton<IOutputDirectoryService, OutputDirectoryService>()
            .AddSingleton<IRecordingFileService, RecordingFileService>()
            .BuildServiceProvider();
    }

    private static readonly DeviceSettings _deviceSettings = new()
        { TargetPressure_Pa = 120, TargetVoltage_mV = 450, TargetSampleRate_Hz = 500000, TargetCurrentRangeHigh = false };

    private static readonly float[] _samples = [1.5f, -2.25f, 3f, 0.125f];

    // StartRecordingAction's steps up to the writer: a working directory for the recording, then
    // samples appended to the borrowed vcax file as WriteSamplesService does.
    private static IRecordingWorkingDirectory _record(ServiceProvider session, string investigationName)
    {
        var recordingDetails = session.GetRequiredService<IRecordingDetails>();
        recordingDetails.InvestigationName = investigationName;
        recordingDetails.SampleId = "SampleA";
        var workingDirectoryService = session.GetRequiredService<IWorkingDirectoryService>();
        workingDirectoryService.CreateNewRecordingWorkingDirectory(recordingDetails, _deviceSettings);
        var workingDirectory = workingDirectoryService.CurrentRecordingWorkingDirectory;
        var vcaxFile = workingDirectory.BorrowVcaxFile();
        vcaxFile.WriteSamples(_samples, _samples.Length);
        workingDirectory.ReturnVcaxFile(ref vcaxFile);
        return workingDirectory;
    }

    // The archive's RawData pair extracted with the 002 tool, checked for the header and samples
    // as written and for the details linked to the vcax file.
    private void _assertArchiveHoldsRecording(string archivePath, string investigationName)
    {
        var extractPath = Directory.CreateDirectory(Path.Combine(_root, "extract" + Guid.NewGuid())).FullName;
        new IdfsArchiveFileManager().Extract(archivePath, extractPath);

        var vcaxPath = Assert.Single(Directory.GetFiles(extractPath, "*.vcax"));
        var detailsPath = Assert.Single(Directory.GetFiles(extractPath, "*_details.xml"));
        Assert.StartsWith($"{investigationName}_120Pa_450mV_", Path.GetFileName(vcaxPath));
        var header = VcaxFile.ReadHeader(vcaxPath);
        Assert.Equal((-450, 120, 500u, 20, "1.2.3"),
            (header.SetVoltage_mV, header.ApsPressure_Pa, header.SampleRate_kHz, header.CurrentRange_nA, header.ControlSuiteVersion));
        Assert.Equal(_samples, VcaxFile.ReadSamples(vcaxPath));
        var details = Gen2RecordingDetailsXmlV1File.ReadDetails(detailsPath);
        Assert.Equal((investigationName, "SampleA", 120), (details.SrExperiment, details.SrSampleId, details.SrPressure));
        Assert.Equal(Path.GetFileName(vcaxPath), Gen2RecordingDetailsXmlV1File.ReadVcaxFileName(detailsPath));
    }

    [Fact]
    public async Task UserSettings_AreCreatedOnFirstUse_AndChangesReachTheRecordingDetails()
    {
        var paths = new ControlSuitePathsService();
        Assert.False(new UserSettingsRepository(paths).UserSettingsExists);
        Assert.StartsWith(_root, paths.GetUserSettingsPath());

        using var session = _startSession();
        var repository = session.GetRequiredService<IUserSettingsRepository>();
        var settings = await repository.GetUserSettingsAsync();
        Assert.Equal((250000u, 0, true, paths.GetDefaultOutputDirectoryPath()),
            (settings.TargetSampleRate_Hz, settings.TargetVoltage_mV, settings.TargetCurrentRangeIsHigh, settings.CurrentOutputDirectoryPath));
        Assert.EndsWith("Brirorex Data", settings.CurrentOutputDirectoryPath);

        var recordingDetails = session.GetRequiredService<IRecordingDetails>();
        settings.ElectrolyteTypes.Add("KCl 1 M");
        settings.SelectedElectrolyteType = "KCl 1 M";
        settings.TargetVoltage_mV = -300;
        settings.TargetPressure_Pa = 40;
        settings.CurrentOutputDirectoryPath = _outputPath;
        settings.CurrentWorkingDirectoryPath = "/somewhere";
        await repository.UpdateUserSettingsAsync(settings);

        // RecordingDetails hears UserSettingsUpdated and refreshes its electrolyte list.
        Assert.Contains("KCl 1 M", recordingDetails.ElectrolyteTypes);
        var readBack = await new UserSettingsRepository(paths).GetUserSettingsAsync();
        Assert.Equal((-300, 40, 250000u, _outputPath, "/somewhere", "KCl 1 M"),
            (readBack.TargetVoltage_mV, readBack.TargetPressure_Pa, readBack.TargetSampleRate_Hz,
             readBack.CurrentOutputDirectoryPath, readBack.CurrentWorkingDirectoryPath, readBack.SelectedElectrolyteType));
        Assert.Equal(settings.ElectrolyteTypes, readBack.ElectrolyteTypes);
    }

    [Fact]
    public async Task Recording_IsSavedAsArchiveInTheInvestigationFolder_AndItsWorkingFolderDeleted()
    {
        using var session = _startSession();
        var workingDirectory = _record(session, "Beads");
        var workingPath = workingDirectory.Path;
        var repository = session.GetRequiredService<IUserSettingsRepository>();
        Assert.Equal(workingPath, (await repository.GetUserSettingsAsync()).CurrentWorkingDirectoryPath);

        // StopRecordingAction: save into the output directory set at start, then delete.
        var outputDirectoryService = session.GetRequiredService<IOutputDirectoryService>();
        outputDirectoryService.InitAndSetCurrentOutputDirectory(_outputPath, "Beads");
        var workingDirectoryService = session.GetRequiredService<IWorkingDirectoryService>();
        workingDirectoryService.SaveRecordingToOutputDirectory(outputDirectoryService.CurrentOutputDirectory);
        workingDirectoryService.DeleteCurrentRecordingWorkingDirectory();

        Assert.False(Directory.Exists(workingPath));
        Assert.Null((await repository.GetUserSettingsAsync()).CurrentWorkingDirectoryPath);
        _assertArchiveHoldsRecording(Assert.Single(Directory.GetFiles(Path.Combine(_outputPath, "Beads"), "*.idf2")), "Beads");
    }

    [Fact]
    public void WorkingFolderLeftByAnEarlierSession_IsRecoveredOnce()
    {
        string workingPath;
        using (var crashedSession = _startSession())
        {
            workingPath = _record(crashedSession, "Crashed").Path;
        }

        // StartupAction's recovery in the next session.
        using var session = _startSession();
        var recoveredDirectory = session.GetRequiredService<IOutputDirectoryService>().CreateRecoveredRecordingsDirectory(_outputPath);
        var workingDirectoryService = session.GetRequiredService<IWorkingDirectoryService>();

        Assert.True(workingDirectoryService.TryRecoverPreviousRecording(recoveredDirectory));
        Assert.False(Directory.Exists(workingPath));
        Assert.StartsWith(_outputPath, recoveredDirectory.Path);
        _assertArchiveHoldsRecording(Assert.Single(Directory.GetFiles(recoveredDirectory.Path, "*.idf2")), "Crashed");
        Assert.False(workingDirectoryService.TryRecoverPreviousRecording(recoveredDirectory));
    }

    [Theory]
    [InlineData("*.vcax")]
    [InlineData("*.xml")]
    [InlineData("*.idf2")]
    public void WorkingFolderMissingAFile_IsNotRecovered(string missingFile)
    {
        string workingPath;
        using (var crashedSession = _startSession())
        {
            workingPath = _record(crashedSession, "Partial").Path;
        }
        File.Delete(Directory.GetFiles(workingPath, missingFile).Single());

        using var session = _startSession();
        var recoveredDirectory = session.GetRequiredService<IOutputDirectoryService>().CreateRecoveredRecordingsDirectory(_outputPath);

        Assert.False(session.GetRequiredService<IWorkingDirectoryService>().TryRecoverPreviousRecording(recoveredDirectory));
        Assert.Empty(Directory.GetFiles(recoveredDirectory.Path));
    }

    [Fact]
    public void SecondWorkingDirectory_WhileOneIsOpen_Throws()
    {
        using var session = _startSession();
        _record(session, "First");

        Assert.Throws<InvalidOperationException>(() => _record(session, "Second"));
    }
}
