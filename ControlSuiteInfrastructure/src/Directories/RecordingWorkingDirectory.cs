using System.IO.Abstractions;
using RpsCommon.Idfs.Archive;
using RpsCommon.Idfs.RecordingDetails;
using RpsCommon.Idfs.Vcax;

namespace ControlSuiteInfrastructure.Services.Directories;

/// <summary>
/// Holds the three open files of one recording in its working folder. A Return takes the file back
/// and clears the caller's reference; Dispose closes the files and deletes the folder.
/// </summary>
public class RecordingWorkingDirectory : IRecordingWorkingDirectory
{
    private readonly IFileSystem _fileSystem;
    private IVcaxFile _vcaxFile;
    private IGen2RecordingDetailsXmlV1File _recordingDetailsFile;
    private IArchiveFile _archiveFile;

    public RecordingWorkingDirectory(IFileSystem fileSystem, IVcaxFile vcaxFile, IGen2RecordingDetailsXmlV1File recordingDetailsFile, IArchiveFile archiveFile, string path)
    {
        _fileSystem = fileSystem;
        _vcaxFile = vcaxFile;
        _recordingDetailsFile = recordingDetailsFile;
        _archiveFile = archiveFile;
        Path = path;
    }

    public string Path { get; }

    public IArchiveFile BorrowArchiveFile() => _archiveFile;
    public IGen2RecordingDetailsXmlV1File BorrowRecordingDetailsFile() => _recordingDetailsFile;
    public IVcaxFile BorrowVcaxFile() => _vcaxFile;

    public void ReturnArchiveFile(ref IArchiveFile archiveFile)
    {
        _archiveFile = archiveFile;
        archiveFile = null!;
    }

    public void ReturnRecordingDetailsFile(ref IGen2RecordingDetailsXmlV1File recordingDetailsFile)
    {
        _recordingDetailsFile = recordingDetailsFile;
        recordingDetailsFile = null!;
    }

    public void ReturnVcaxFile(ref IVcaxFile vcaxFile)
    {
        _vcaxFile = vcaxFile;
        vcaxFile = null!;
    }

    public void Dispose()
    {
        _vcaxFile.Dispose();
        _recordingDetailsFile.Dispose();
        _archiveFile.Dispose();
        if (_fileSystem.Directory.Exists(Path))
        {
            _fileSystem.Directory.Delete(Path, true);
        }
    }
}
