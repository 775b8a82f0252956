// Stand-in for the IDFS archive part of the outside RpsCommon library (RpsCommon.Idfs.Archive,
// .Archive.ArchiveManager, .FSManagement). The archive is written by the IdfsArchiveManager program
// (002), which the build copies beside the running program's files; it is run through the dotnet host.
using System.Diagnostics;
using RpsCommon.Idfs.Archive;
using RpsCommon.Idfs.Archive.ArchiveManager;
using RpsCommon.Idfs.RecordingDetails;
using RpsCommon.Idfs.Vcax;

namespace RpsCommon.Idfs.Archive
{
    public interface IArchiveFile : IDisposable
    {
        string GetPath();

        void AddRecording(IVcaxFile vcaxFile, IGen2RecordingDetailsXmlV1File recordingDetailsFile);
    }

    /// <summary>
    /// The archive tool opens and closes the archive on every call, so no handle stays open.
    /// </summary>
    public class ArchiveFile : IArchiveFile
    {
        private const string RawDataDirectory = "RawData";
        private readonly string _path;
        private readonly IArchiveFileManager _archiveFileManager;

        internal ArchiveFile(string path, IArchiveFileManager archiveFileManager)
        {
            _path = path;
            _archiveFileManager = archiveFileManager;
        }

        public string GetPath() => _path;

        /// <summary>
        /// Both files go into RawData under their own names, replacing files of the same name.
        /// </summary>
        public void AddRecording(IVcaxFile vcaxFile, IGen2RecordingDetailsXmlV1File recordingDetailsFile)
        {
            _addRawData(vcaxFile.GetPath());
            _addRawData(recordingDetailsFile.GetPath());
        }

        private void _addRawData(string filePath)
        {
            _archiveFileManager.AddFile(_path, RawDataDirectory + Path.DirectorySeparatorChar + Path.GetFileName(filePath), filePath);
        }

        public void Dispose()
        {
        }
    }
}

namespace RpsCommon.Idfs.Archive.ArchiveManager
{
    public interface IArchiveFileManager
    {
        void CreateArchive(string archiveFilePath);

        void AddFile(string archiveFilePath, string pathInArchive, string sourceFilePath);

        /// <summary>
        /// Without pathInArchive every recording in RawData (&lt;base&gt;.vcax and &lt;base&gt;_details.xml),
        /// else the one file.
        /// </summary>
        void Extract(string archiveFilePath, string outputDirectoryPath, string? pathInArchive = null);
    }

    /// <summary>
    /// Runs IdfsArchiveManager.dll from AppContext.BaseDirectory and throws, with the program's output,
    /// when it exits with a non-zero code.
    /// </summary>
    public class IdfsArchiveFileManager : IArchiveFileManager
    {
        private const string ArchiveManagerFileName = "IdfsArchiveManager.dll";

        public void CreateArchive(string archiveFilePath) => _run("create", archiveFilePath);

        public void AddFile(string archiveFilePath, string pathInArchive, string sourceFilePath) =>
            _run("add", archiveFilePath, pathInArchive, sourceFilePath);

        public void Extract(string archiveFilePath, string outputDirectoryPath, string? pathInArchive = null)
        {
            if (pathInArchive == null)
                _run("extract", archiveFilePath, outputDirectoryPath);
            else
                _run("extract", archiveFilePath, outputDirectoryPath, pathInArchive);
        }

        private static void _run(params string[] arguments)
        {
            // The running program's own host when it is dotnet, else the dotnet on the PATH.
            var host = Environment.ProcessPath;
            if (host == null || Path.GetFileNameWithoutExtension(host) != "dotnet")
                host = "dotnet";

            var startInfo = new ProcessStartInfo(host)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, ArchiveManagerFileName));
            foreach (var argument in arguments)
                startInfo.ArgumentList.Add(argument);

            using var process = Process.Start(startInfo)!;
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException(
                    $"IdfsArchiveManager {arguments[0]} failed with exit code {process.ExitCode}: {output}{error.Result}");
            }
        }
    }
}

namespace RpsCommon.Idfs.FSManagement
{
    public interface IArchiveFileFactory
    {
        IArchiveFile CreateArchiveFile(string archiveFilePath);

        IArchiveFile OpenExistingArchiveFile(string archiveFilePath);
    }

    public class ArchiveFileFactory(IArchiveFileManager archiveFileManager) : IArchiveFileFactory
    {
        public ArchiveFileFactory() : this(new IdfsArchiveFileManager())
        {
        }

        /// <summary>
        /// The new archive holds the VCA marker and the Processed and RawData folders.
        /// </summary>
        public IArchiveFile CreateArchiveFile(string archiveFilePath)
        {
            archiveFileManager.CreateArchive(archiveFilePath);
            return new ArchiveFile(Path.GetFullPath(archiveFilePath), archiveFileManager);
        }

        public IArchiveFile OpenExistingArchiveFile(string archiveFilePath) =>
            new ArchiveFile(Path.GetFullPath(archiveFilePath), archiveFileManager);
    }
}
