/*
 * Holds the current output directory, which is set by path and investigation name, and creates
 * recovered-recording folders.
 */
namespace ControlSuiteInfrastructure.Services.Directories;

public interface IOutputDirectoryService
{
    IOutputDirectory CurrentOutputDirectory { get; }
    IOutputDirectory CreateRecoveredRecordingsDirectory(string outputDirectoryPath);
    void InitAndSetCurrentOutputDirectory(string outputPath, string investigationName);
}
