/*
 * Command-line tool that creates SolFS storage archives, adds files to them and extracts files
 * from them. Main takes the raw process arguments, drops the executable path and the command word,
 * and hands the rest to one handler per command. Each handler checks its argument count, prints
 * usage and returns 1 on bad input or on a caught exception, and returns 0 otherwise. Archive
 * wraps one open SolFSStorage that it owns until Dispose, and each handler opens it in a using
 * block so the storage is released on success and on failure. Archives made by the create command
 * hold a root marker file and the Processed and RawData directories, and the bulk extract reads
 * only from RawData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32.SafeHandles;
using SolFS;
using System.Linq;

namespace IdfsArchiveManager
{
    /// <summary>
    /// Owns a single opened storage; instances come only from CreateAndOpen or Open, so every
    /// Archive wraps a storage that has already been opened.
    /// </summary>
    public class Archive : IDisposable
    {
        /// <summary>
        /// Kept only so the size error in GetFileContentsBytes can name the archive.
        /// </summary>
        private readonly string _archiveFilePath;
        private readonly SolFSStorage _solFsStorage;

        private Archive(string archiveFilePath, SolFSStorage solFsStorage)
        {
            _archiveFilePath = archiveFilePath;
            _solFsStorage = solFsStorage;
        }

        /// <summary>
        /// Registers the library key before building the storage object; the storage is not opened
        /// here, so callers must still call Open with a mode.
        /// </summary>
        private static SolFSStorage _createStorage(string archiveFilePath)
        {
            SolFSStorage.SetRegistrationKey(
                "<SOLFS_REGISTRATION_KEY>");

            return new SolFSStorage { FileName = archiveFilePath };
        }

        /// <summary>
        /// Fails if the archive file already exists, because the storage is opened in create-new
        /// mode.
        /// </summary>
        public static Archive CreateAndOpen(string archivePath)
        {
            SolFSStorage solFsStorage = _createStorage(archivePath);
            try
            {
                solFsStorage.Open(StorageOpenMode.omCreateNew);

                // Writes a small marker file named VCA at the storage root with the text VCA.
                using (var file = new SolFSStream(solFsStorage, "VCA", true, false, true, true, true, "", SolFSEncryption.ecNoEncryption, 0, SolFSCompression.cmNone, 1, 16))
                using (TextWriter writer = new StreamWriter(file))
                {
                    writer.Write("VCA");
                }
            }
            catch
            {
                solFsStorage.Dispose();
                throw;
            }
            return new Archive(archivePath, solFsStorage);
        }

        /// <summary>
        /// Opens an existing storage; an exception here leaves the storage object undisposed and
        /// passes to the caller.
        /// </summary>
        public static Archive Open(string archivePath)
        {
            SolFSStorage solFsStorage = _createStorage(archivePath);
            solFsStorage.Open(StorageOpenMode.omOpenExisting);
            return new Archive(archivePath, solFsStorage);
        }

        /// <summary>
        /// Copies from the stream's current position to its end, so callers must set Position first
        /// if the stream may have been read. Errors are printed in full and reported as false
        /// rather than thrown.
        /// </summary>
        public bool Add(FileStream item, string targetPath)
        {
            try
            {
                using (var file = new SolFSStream(_solFsStorage, targetPath, true, true, true, true, true, "", SolFSEncryption.ecNoEncryption, 0))
                {
                    item.CopyTo(file);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return false;
            }

            return true;
        }

        public void CreateDirectory(string directoryPath)
        {
            _solFsStorage.CreateDirectory(directoryPath);
        }

        /// <summary>
        /// Reads a whole stored file into memory, refusing files longer than int.MaxValue bytes.
        /// </summary>
        public byte[] GetFileContentsBytes(string path)
        {
            using (var solFSStream = new SolFSStream(_solFsStorage, path, false, true, true, true, true, "password", SolFSEncryption.ecCustom256, 0))
            {
                if (solFSStream.Length > int.MaxValue)
                    throw new Exception("Archive file: " + _archiveFilePath + " is too big");
                var totalLength = (int)solFSStream.Length;
                var currentLength = 0;
                var buffer = new byte[solFSStream.Length];

                // Read may return fewer bytes than asked, so the loop repeats until the buffer is
                // full; for a 10-byte file read as 4 then 6 bytes, currentLength goes 0, 4, 10. If
                // Read returns 0 early, the unread tail of the buffer stays zero.
                while (currentLength < totalLength)
                {
                    var bytesRead = solFSStream.Read(buffer, currentLength, totalLength - currentLength);
                    if (bytesRead <= 0)
                        break;
                    currentLength += bytesRead;
                }

                return buffer;
            }
        }

        /// <summary>
        /// Returns the names of the entries directly under path, found with a wildcard search; an
        /// empty list means nothing matched.
        /// </summary>
        public List<string> ListFilesAtPath(string path)
        {
            List<string> fileNames = new List<string>();

            StorageSearch storageSearch = default;

            for (bool foundItem = _solFsStorage.FindFirst(path + Path.DirectorySeparatorChar + "*", -1, ref storageSearch); foundItem; foundItem = _solFsStorage.FindNext(ref storageSearch))
            {
                fileNames.Add(storageSearch.FileName);
            }

            return fileNames;
        }

        /// <summary>
        /// The stored file and the output file share fileName; File.Create overwrites any existing
        /// output file. Only the exception message is printed, with no newline, and false is
        /// returned.
        /// </summary>
        public bool ExtractFileToPath(string fileName, string sourcePath, string targetPath)
        {
            try
            {
                using (var sourceStream = new SolFSStream(_solFsStorage, sourcePath + Path.DirectorySeparatorChar + fileName, false, true, true, true, true, "password", SolFSEncryption.ecCustom256, 0))
                {
                    using (var targetStream = File.Create(targetPath + Path.DirectorySeparatorChar + fileName))
                    {
                        sourceStream.CopyTo(targetStream);
                        targetStream.Flush();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Closes the underlying storage; the Archive must not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            _solFsStorage.Dispose();
        }
    }

    public class IdfsArchiveManager
    {
        private static void _printHelpMessage()
        {
            Console.Write("Usage:\nIdfsArchiveManager.exe create <archive_file_path>\nIdfsArchiveManager.exe add <archive_file_path> <destination_file_path> <soure_file_path>\nIdfsArchiveManager.exe extract <archive_file_path> <destination_directory_path> [<source_file_path>]\n\nCommands:\n   * create:   Create a new idfs archive file with path specified by <archive_file_path>. Also creates necessary internal directory structure.\n\n   * add:      Add file specified by <source_file_path> to archive specified by <archive_file_path> with path specified in <destination_file_path>.\n               <destination_file_path> is relative to the root of the archive's file system.\n\n   * extract:  Extract all RECORDING files from archive at <archive_file_path> to <destination_directory_path> (keeping original file names) if \n               <source_file_path> is omitted. Otherwise, only extracts file at <source_file_path> to <destination_directory_path> \n               (keeping original source file name again).");
        }

        /// <summary>
        /// Expects exactly one argument, the new archive path, and lays out the two directories the
        /// other commands use.
        /// </summary>
        private static int _handleCreate(List<string> args)
        {
            if (args.Count != 1)
            {
                Console.WriteLine("Invalid number of arguments given to create command");
                _printHelpMessage();
                return 1;
            }

            var archiveFilePath = args[0];
            try
            {
                using (var archive = Archive.CreateAndOpen(archiveFilePath))
                {
                    archive.CreateDirectory("Processed");
                    archive.CreateDirectory("RawData");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Handles two argument layouts. With --handle first, the arguments are archive path,
        /// target path inside the archive and a file handle given as a decimal number. Otherwise
        /// they are archive path, target path and source file path.
        /// </summary>
        private static int _handleAdd(List<string> addCommandArguments)
        {
            if (addCommandArguments.Count > 0 && addCommandArguments[0] == "--handle")
            {
                try
                {
                    // The handle is parsed as a 64-bit integer and wrapped with ownership, so
                    // disposing the stream closes it. This branch does not check the argument
                    // count; a short list throws ArgumentOutOfRangeException, which the catch
                    // turns into exit code 1.
                    using (var safeFileHandle = new SafeFileHandle(new IntPtr(long.Parse(addCommandArguments[3])), true))
                    using (var recordingFileStream = new FileStream(safeFileHandle, FileAccess.Read))
                    using (var archive = Archive.Open(addCommandArguments[1]))
                    {
                        // Rewinds the inherited stream, because Add copies only from the current
                        // position.
                        recordingFileStream.Position = 0;
                        if (!archive.Add(recordingFileStream, addCommandArguments[2]))
                            return 1;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    return 1;
                }
            }
            else
            {
                if (addCommandArguments.Count != 3)
                {
                    Console.WriteLine("Invalid number of arguments given to add command");
                    _printHelpMessage();
                    return 1;
                }

                try
                {
                    using (var recordingFileStream = File.Open(addCommandArguments[2], FileMode.Open, FileAccess.Read))
                    using (var archive = Archive.Open(addCommandArguments[0]))
                    {
                        if (!archive.Add(recordingFileStream, addCommandArguments[1]))
                            return 1;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Takes the archive path and the output directory, plus an optional source path inside the
        /// archive that selects single-file mode.
        /// </summary>
        private static int _handleExtract(List<string> extractCommandArguments)
        {
            if ((extractCommandArguments.Count != 3) && (extractCommandArguments.Count != 2))
            {
                Console.WriteLine("Invalid number of arguments given to extract command");
                _printHelpMessage();
                return 1;
            }

            try
            {
                var archiveFilePath = extractCommandArguments[0];
                var outputDirectoryPath = extractCommandArguments[1];
                string sourceFilePath = null;
                if (extractCommandArguments.Count == 3)
                {
                    sourceFilePath = extractCommandArguments[2];
                }

                using (var archive = Archive.Open(archiveFilePath))
                {
                    if (sourceFilePath == null)
                    {
                        // Picks RawData entries whose names contain .vcax and strips the
                        // extension, so rec1.vcax gives rec1, and then both rec1_details.xml and
                        // rec1.vcax are extracted.
                        var rawFiles = archive.ListFilesAtPath("RawData")
                            .FindAll(fileName => fileName.Contains(".vcax"))
                            .Select(fileName => Path.GetFileNameWithoutExtension(fileName));
                        foreach (var rawFileWithoutExtension in rawFiles)
                        {
                            // The results are ignored here, so a missing details file is printed
                            // and the loop goes on.
                            archive.ExtractFileToPath($"{rawFileWithoutExtension}_details.xml", "RawData", outputDirectoryPath);
                            archive.ExtractFileToPath($"{rawFileWithoutExtension}.vcax", "RawData", outputDirectoryPath);
                        }
                    }
                    else
                    {
                        // Splits the archive path into the name and directory that
                        // ExtractFileToPath joins again; for a bare name the directory is empty
                        // and the rebuilt path begins with the separator.
                        var sourceFileName = Path.GetFileName(sourceFilePath);
                        var sourceFileDirectory = Path.GetDirectoryName(sourceFilePath);
                        if (!archive.ExtractFileToPath(sourceFileName, sourceFileDirectory, outputDirectoryPath))
                            return 1;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Uses Environment.GetCommandLineArgs, whose first element is the executable path, so
        /// index 1 is the command and a length of 1 means no command was given.
        /// </summary>
        public static int Main()
        {
            string[] args = Environment.GetCommandLineArgs();

            if (args.Length == 1)
            {
                Console.WriteLine("Error: No command speicifed");
                _printHelpMessage();
                return 1;
            }

            string command = args[1];

            List<string> commandArguments = args.ToList();
            // Removes the executable path and the command, leaving only the handler's own
            // arguments.
            commandArguments.RemoveRange(0, 2);

            switch (command)
            {
                case "create":
                    return _handleCreate(commandArguments);
                case "add":
                    return _handleAdd(commandArguments);
                case "extract":
                    return _handleExtract(commandArguments);
                default:
                    Console.WriteLine("Invalid command: " + args[1]);
                    _printHelpMessage();
                    return 1;
            }
        }
    }
}
