/*
 * Creates or reopens the three files that make up a recording: the archive, the recording-details
 * XML and the VCAX file. Creating a file needs the recording details, the device settings and a
 * destination folder. The details file also takes the VCAX file name, while opening an existing
 * file needs only its path.
 */
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Recordings;
using RpsCommon.Idfs.Archive;
using RpsCommon.Idfs.RecordingDetails;
using RpsCommon.Idfs.Vcax;

namespace ControlSuiteInfrastructure.Services.Directories;

public interface IRecordingFileService
{
    IArchiveFile CreateArchiveFile(IRecordingDetails recordingDetails, DeviceSettings deviceSettings,
        string destinationDirectoryPath);

    IGen2RecordingDetailsXmlV1File CreateRecordingDetailsFile(IRecordingDetails recordingDetails,
        DeviceSettings deviceSettings, string destinationDirectoryPath, string vcaxFileName);

    IVcaxFile CreateVcaxFile(IRecordingDetails recordingDetails, DeviceSettings deviceSettings,
        string destinationDirectoryPath);

    IArchiveFile OpenExistingArchiveFile(string archiveFilePath);

    IGen2RecordingDetailsXmlV1File OpenExistingRecordingDetailsFile(string recordingDetailsFilePath);

    IVcaxFile OpenExistingVcaxFile(string vcaxFilePath);
}
