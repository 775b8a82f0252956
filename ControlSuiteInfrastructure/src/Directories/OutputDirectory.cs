using System.IO.Abstractions;
using RpsCommon.Idfs.Archive;

namespace ControlSuiteInfrastructure.Services.Directories;

/// <summary>
/// A folder that archives are copied into; the destination name is made from the archive's path.
/// </summary>
public class OutputDirectory : IOutputDirectory
{
    private readonly IFileSystem _fileSystem;
    private readonly Func<string, string> _createDestinationPath;

    public OutputDirectory(IFileSystem fileSystem, string path, Func<string, string> createDestinationPath)
    {
        _fileSystem = fileSystem;
        Path = path;
        _createDestinationPath = createDestinationPath;
    }

    public string Path { get; }

    public void CopyArchive(IArchiveFile sourceArchive)
    {
        var sourcePath = sourceArchive.GetPath();
        _fileSystem.File.Copy(sourcePath, _createDestinationPath(sourcePath), true);
    }
}
