/*
 * Manages the working folder of the recording in progress. It can create the folder from details
 * and settings, delete it, save it to an output directory, or try to recover an earlier recording
 * into one.
 */
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Recordings;

namespace ControlSuiteInfrastructure.Services.Directories;

public interface IWorkingDirectoryService
{
    IRecordingWorkingDirectory CurrentRecordingWorkingDirectory { get; }

    void CreateNewRecordingWorkingDirectory(IRecordingDetails recordingDetails, DeviceSettings deviceSettings);
    void DeleteCurrentRecordingWorkingDirectory();
    void SaveRecordingToOutputDirectory(IOutputDirectory outputDirectory);
    bool TryRecoverPreviousRecording(IOutputDirectory outputDirectory);
}
