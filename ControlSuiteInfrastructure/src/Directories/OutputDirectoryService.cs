using System.IO.Abstractions;

namespace ControlSuiteInfrastructure.Services.Directories;

/// <summary>
/// Makes the folders saved archives are copied into: &lt;output&gt;/&lt;investigation name&gt; for a
/// recording, and &lt;output&gt;/Recovered Recordings for one recovered from an earlier session.
/// </summary>
public class OutputDirectoryService : IOutputDirectoryService
{
    private readonly IFileSystem _fileSystem;
    private readonly IControlSuitePathsService _controlSuitePathsService;

    public OutputDirectoryService(IFileSystem fileSystem, IControlSuitePathsService controlSuitePathsService)
    {
        _fileSystem = fileSystem;
        _controlSuitePathsService = controlSuitePathsService;
    }

    public IOutputDirectory CurrentOutputDirectory { get; private set; } = null!;

    /// <summary>
    /// No output path set (null or empty) means the default output folder.
    /// </summary>
    public IOutputDirectory CreateRecoveredRecordingsDirectory(string? outputDirectoryPath)
    {
        if (string.IsNullOrEmpty(outputDirectoryPath))
        {
            outputDirectoryPath = _controlSuitePathsService.GetDefaultOutputDirectoryPath();
        }
        var path = _fileSystem.Directory.CreateDirectory(Path.Combine(outputDirectoryPath, "Recovered Recordings")).FullName;
        return new OutputDirectory(_fileSystem, path,
            archivePath => _controlSuitePathsService.CreateRecoveredArchivePath(archivePath, path));
    }

    public void InitAndSetCurrentOutputDirectory(string outputPath, string investigationName)
    {
        var path = _fileSystem.Directory.CreateDirectory(Path.Combine(outputPath, investigationName)).FullName;
        CurrentOutputDirectory = new OutputDirectory(_fileSystem, path,
            archivePath => Path.Combine(path, Path.GetFileName(archivePath)));
    }
}
