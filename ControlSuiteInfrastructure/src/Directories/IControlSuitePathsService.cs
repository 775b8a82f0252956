/*
 * Builds the file and folder names used for recordings. The archive, recording, VCAX and XML names
 * are each derived from the investigation name plus pressure and voltage already formatted as
 * strings. It also gives the default output and settings paths. The Try method follows the Try
 * pattern and reports through its bool whether an archive path from an earlier session was found
 * in the user settings.
 */
using ControlSuiteDomain.Entities.Users;

namespace ControlSuiteInfrastructure.Services.Directories;

public interface IControlSuitePathsService
{
    string CreateArchiveName(string investigationName, string recordingPressure_Pa, string recordingVoltage_mV);
    string CreateRecordingFileNameFormat(string investigationName, string recordingPressure_Pa, string recordingVoltage_mV);
    string CreateRecoveredArchivePath(string recoveredArchivePath, string outputDirectoryPath);
    string CreateVcaxFileName(string investigationName, string recordingPressure_Pa, string recordingVoltage_mV);
    string CreateXmlName(string investigationName, string recordingPressure_Pa, string recordingVoltage_mV);
    string GetDefaultOutputDirectoryPath();
    string GetUserSettingsPath();
    void SetTimeStamp();
    bool TryGetArchivePathFromPreviousSession(UserSettings userSettings, out string recoveredArchivePath);
}
