using ControlSuiteDomain.Entities.Users;

namespace ControlSuiteInfrastructure.Services.Directories;

/// <summary>
/// Names the program's files and folders: the user settings JSON under the user's application data,
/// the default output folder under Documents, and the recording files, whose names share the time
/// stamp taken by the last SetTimeStamp.
/// </summary>
public class ControlSuitePathsService : IControlSuitePathsService
{
    private string _timeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");

    public string CreateRecordingFileNameFormat(string investigationName, string recordingPressure_Pa, string recordingVoltage_mV)
        => $"{investigationName}_{recordingPressure_Pa}Pa_{recordingVoltage_mV}mV_{_timeStamp}";

    public string CreateArchiveName(string investigationName, string recordingPressure_Pa, string recordingVoltage_mV)
        => CreateRecordingFileNameFormat(investigationName, recordingPressure_Pa, recordingVoltage_mV) + ".idf2";

    public string CreateVcaxFileName(string investigationName, string recordingPressure_Pa, string recordingVoltage_mV)
        => CreateRecordingFileNameFormat(investigationName, recordingPressure_Pa, recordingVoltage_mV) + ".vcax";

    // The "<base>_details.xml" form pairs with "<base>.vcax" when the archive tool extracts them.
    public string CreateXmlName(string investigationName, string recordingPressure_Pa, string recordingVoltage_mV)
        => CreateRecordingFileNameFormat(investigationName, recordingPressure_Pa, recordingVoltage_mV) + "_details.xml";

    public string CreateRecoveredArchivePath(string recoveredArchivePath, string outputDirectoryPath)
        => Path.Combine(outputDirectoryPath, Path.GetFileNameWithoutExtension(recoveredArchivePath) + "_recovered.idf2");

    public string GetDefaultOutputDirectoryPath()
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), "Brirorex Data");

    public string GetUserSettingsPath()
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Brirorex", "UserSettings.json");

    public void SetTimeStamp() => _timeStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");

    public bool TryGetArchivePathFromPreviousSession(UserSettings userSettings, out string recoveredArchivePath)
    {
        recoveredArchivePath = "";
        if (!Directory.Exists(userSettings.CurrentWorkingDirectoryPath))
        {
            return false;
        }
        recoveredArchivePath = Directory.EnumerateFiles(userSettings.CurrentWorkingDirectoryPath, "*.idf2").FirstOrDefault() ?? "";
        return recoveredArchivePath != "";
    }
}
