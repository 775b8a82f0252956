/*
 * A destination folder that archive files can be copied into.
 */
using RpsCommon.Idfs.Archive;

namespace ControlSuiteInfrastructure.Services.Directories;

public interface IOutputDirectory
{
    string Path { get; }
    void CopyArchive(IArchiveFile sourceArchive);
}
