/*
 * A disposable recording folder that lends out its three files. Callers borrow a file and later
 * return it through a ref parameter, so the implementation can change the caller's variable on
 * return.
 */
using RpsCommon.Idfs.Archive;
using RpsCommon.Idfs.RecordingDetails;
using RpsCommon.Idfs.Vcax;

namespace ControlSuiteInfrastructure.Services.Directories;

public interface IRecordingWorkingDirectory : IDisposable
{
    public string Path { get; }

    public IArchiveFile BorrowArchiveFile();
    public IGen2RecordingDetailsXmlV1File BorrowRecordingDetailsFile();
    public IVcaxFile BorrowVcaxFile();

    public void ReturnArchiveFile(ref IArchiveFile archiveFile);
    public void ReturnRecordingDetailsFile(ref IGen2RecordingDetailsXmlV1File recordingDetailsFile);
    public void ReturnVcaxFile(ref IVcaxFile vcaxFile);
}
