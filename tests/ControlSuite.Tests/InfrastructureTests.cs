/*
 * Starts the program through TestProgram with no instrument, inside a temporary home of its own,
 * and checks two failure paths of the recording working directory. A helper takes a recording as
 * far as writing samples to its vcax file and leaves the directory open. One test ends the program
 * at that point, deletes one of the working folder's files and starts again. The other opens a
 * second working directory while the first is still open.
 */
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Services.Users;
using ControlSuiteInfrastructure.Services.Directories;
using Microsoft.Extensions.DependencyInjection;

namespace ControlSuite.Tests;

// The recording working folder's error paths (005) in the program as App starts it, with no
// instrument, in a home of its own.
public class InfrastructureTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own home, and Dispose
    /// removes it.
    /// </summary>
    private readonly TestHome _home = new("infra-home-");

    public void Dispose() => _home.Dispose();

    private static readonly DeviceSettings _deviceSettings = new()
        { TargetPressure_Pa = 120, TargetVoltage_mV = 450, TargetSampleRate_Hz = 500000, TargetCurrentRangeHigh = false };

    private static readonly float[] _samples = [1.5f, -2.25f, 3f, 0.125f];

    // StartRecordingAction's steps up to the writer: a working directory for the recording, then
    // samples appended to the borrowed vcax file as WriteSamplesService does.
    private static IRecordingWorkingDirectory _record(IServiceProvider program, string investigationName)
    {
        var recordingDetails = program.GetRequiredService<IRecordingDetails>();
        recordingDetails.InvestigationName = investigationName;
        recordingDetails.SampleId = "SampleA";
        var workingDirectoryService = program.GetRequiredService<IWorkingDirectoryService>();
        workingDirectoryService.CreateNewRecordingWorkingDirectory(recordingDetails, _deviceSettings);
        var workingDirectory = workingDirectoryService.CurrentRecordingWorkingDirectory;
        var vcaxFile = workingDirectory.BorrowVcaxFile();
        vcaxFile.WriteSamples(_samples, _samples.Length);
        // The file is borrowed and handed back by reference, and the working directory is left
        // open, as a recording in progress would leave it.
        workingDirectory.ReturnVcaxFile(ref vcaxFile);
        return workingDirectory;
    }

    [Theory]
    [InlineData("*.vcax")]
    [InlineData("*.xml")]
    [InlineData("*.idf2")]
    public async Task WorkingFolderMissingAFile_IsNotRecoveredAtTheNextStart(string missingFile)
    {
        var crashed = await TestProgram.StartAsync(new TestWindowManager());
        // Ending the program without finishing the recording leaves its working folder behind for
        // the next start to find.
        string workingPath = _record(crashed, "Partial").Path;
        await TestProgram.EndAsync(crashed);
        // Single() requires exactly one matching file, so the folder must hold one file of each
        // kind before this delete.
        File.Delete(Directory.GetFiles(workingPath, missingFile).Single());

        var windowManager = new TestWindowManager();
        var next = await TestProgram.StartAsync(windowManager);
        try
        {
            var output = (await next.GetRequiredService<IUserSettingsRepository>().GetUserSettingsAsync()).CurrentOutputDirectoryPath;
            Assert.Empty(windowManager.RecoveredRecordings);
            // A folder missing any one file yields neither a recovered-recording report nor a file
            // under Recovered Recordings.
            Assert.Empty(Directory.GetFiles(Path.Combine(output, "Recovered Recordings")));
        }
        finally { await TestProgram.EndAsync(next); }
    }

    [Fact]
    public async Task SecondWorkingDirectory_WhileOneIsOpen_Throws()
    {
        var program = await TestProgram.StartAsync(new TestWindowManager());
        try
        {
            _record(program, "First");

            // The first working directory is still current, so creating a second must throw.
            Assert.Throws<InvalidOperationException>(() => _record(program, "Second"));
        }
        finally { await TestProgram.EndAsync(program); }
    }
}
