/*
 * Manages at most one recording working directory at a time: a new temp subdirectory holding a
 * vcax file, a recording details file and an archive file. Its path is written to user settings
 * when it is created and cleared when it is deleted. That lets TryRecoverPreviousRecording find a
 * leftover folder from an earlier run and save it to an output directory. Saving adds the vcax and
 * details files to the archive before the archive is copied. Every public method works under one
 * lock and blocks on the async user-settings calls.
 */
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Entities.Users;
using ControlSuiteDomain.Services.Users;
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;

namespace ControlSuiteInfrastructure.Services.Directories
{
    public class WorkingDirectoryService : IWorkingDirectoryService
    {
        private readonly IFileSystem _fileSystem;
        private readonly IRecordingFileService _recordingFileService;
        private readonly IUserSettingsRepository _userSettingsRepository;
        private readonly IControlSuitePathsService _controlSuitePathsService;
        /// <summary>
        /// Taken by every public member. Monitor locks are re-entrant, so the assert helpers can
        /// read CurrentRecordingWorkingDirectory, which locks again, while the lock is held.
        /// </summary>
        private object _recordingWorkingDirectoryLock = new object();


        public WorkingDirectoryService(IControlSuitePathsService controlSuitePathsService, IFileSystem fileSystem, IRecordingFileService recordingFileService, IUserSettingsRepository userSettingsRepository)
        {
            _controlSuitePathsService = controlSuitePathsService;
            _fileSystem = fileSystem;
            _recordingFileService = recordingFileService;
            _userSettingsRepository = userSettingsRepository;
        }



        /// <summary>
        /// Null when no recording is in progress. Set only by CreateNewRecordingWorkingDirectory
        /// and cleared only by DeleteCurrentRecordingWorkingDirectory.
        /// </summary>
        IRecordingWorkingDirectory? _currentRecordingWorkingDirectory;
        public IRecordingWorkingDirectory? CurrentRecordingWorkingDirectory
        {
            get
            {
                lock (_recordingWorkingDirectoryLock)
                {
                    return _currentRecordingWorkingDirectory;
                }
            }
        }


        private void _assertNoCurrentRecordingWorkingDirectory()
        {
            if (CurrentRecordingWorkingDirectory != null)
            {
                throw new InvalidOperationException("Recording working directory already exists");
            }
        }

        private void _assertUserSettingsExist()
        {
            if (!_userSettingsRepository.UserSettingsExists)
            {
                throw new InvalidOperationException("User settings no found");
            }
        }

        private void _assertCurrentRecordingWorkingDirectoryExists()
        {
            if (CurrentRecordingWorkingDirectory == null)
            {
                throw new InvalidOperationException("Current recording working directory does not exist");
            }
        }

        /// <summary>
        /// Throws if there are no user settings or a recording is already current. Returns false,
        /// changing nothing, if the saved folder is missing or lacks any of the three file types;
        /// where several files share an extension, the first one listed is taken. On success the
        /// folder's recording is saved and the directory disposed, but the path in user settings is
        /// left as it is and no current directory is set.
        /// </summary>
        public bool TryRecoverPreviousRecording(IOutputDirectory outputDirectory)
        {
            lock (_recordingWorkingDirectoryLock)
            {
                _assertUserSettingsExist();
                _assertNoCurrentRecordingWorkingDirectory();
                // Blocks on the async call while holding the lock.
                var userSettings = _userSettingsRepository.GetUserSettingsAsync().Result;

                if (!_fileSystem.Directory.Exists(userSettings.CurrentWorkingDirectoryPath))
                {
                    return false;
                }

                var availableFiles = _fileSystem.Directory.EnumerateFiles(userSettings.CurrentWorkingDirectoryPath).ToList();
                // The extension comparison is exact and case-sensitive, so ".VCAX" would not
                // match.
                var vcaxFilePath = availableFiles.FirstOrDefault(path => Path.GetExtension(path) == ".vcax");
                var recordingDetailsFilePath = availableFiles.FirstOrDefault(path => Path.GetExtension(path) == ".xml");
                var archiveFilePath = availableFiles.FirstOrDefault(path => Path.GetExtension(path) == ".idf2");

                if (vcaxFilePath == null)
                {
                    return false;
                }

                if (recordingDetailsFilePath == null)
                {
                    return false;
                }

                if (archiveFilePath == null)
                {
                    return false;
                }

                var vcaxFile = _recordingFileService.OpenExistingVcaxFile(vcaxFilePath);
                var recordingDetailsFile = _recordingFileService.OpenExistingRecordingDetailsFile(recordingDetailsFilePath);
                var archiveFile = _recordingFileService.OpenExistingArchiveFile(archiveFilePath);
                var recordingWorkingDirectory = new RecordingWorkingDirectory(_fileSystem, vcaxFile, recordingDetailsFile, archiveFile, userSettings.CurrentWorkingDirectoryPath);

                try
                {
                    _saveRecordingToOutputDirectory(recordingWorkingDirectory, outputDirectory);
                }
                catch
                {
                    // Disposing the directory would delete the recording that was not saved, so only
                    // its files are closed; the folder stays for the next start to recover.
                    vcaxFile.Dispose();
                    recordingDetailsFile.Dispose();
                    archiveFile.Dispose();
                    throw;
                }

                // Reached only after a successful save, so the recovered folder is disposed only
                // once its recording is in the output directory.
                recordingWorkingDirectory.Dispose();

                return true;
            }
        }

        public void SaveRecordingToOutputDirectory(IOutputDirectory outputDirectory)
        {
            lock (_recordingWorkingDirectoryLock)
            {
                _assertCurrentRecordingWorkingDirectoryExists();
                _saveRecordingToOutputDirectory(CurrentRecordingWorkingDirectory!, outputDirectory);
            }
        }


        /// <summary>
        /// Borrows all three files, adds the vcax and details files to the archive, then copies the
        /// archive out, so the copy already holds the recording. The files are returned in the
        /// order archive, vcax, details.
        /// </summary>
        private void _saveRecordingToOutputDirectory(IRecordingWorkingDirectory recordingWorkingDirectory, IOutputDirectory outputDirectory)
        {
            var vcaxFile = recordingWorkingDirectory.BorrowVcaxFile();
            var recordingDetailsFile = recordingWorkingDirectory.BorrowRecordingDetailsFile();
            var archiveFile = recordingWorkingDirectory.BorrowArchiveFile();
            archiveFile.AddRecording(vcaxFile, recordingDetailsFile);

            outputDirectory.CopyArchive(archiveFile);
            recordingWorkingDirectory.ReturnArchiveFile(ref archiveFile);
            recordingWorkingDirectory.ReturnVcaxFile(ref vcaxFile);
            recordingWorkingDirectory.ReturnRecordingDetailsFile(ref recordingDetailsFile);
        }


        /// <summary>
        /// Throws if a recording directory is already current or no user settings are stored.
        /// SetTimeStamp runs before any of the three files is created. The path is saved to user
        /// settings before the directory becomes current, so from then on an unclean exit leaves a
        /// folder that TryRecoverPreviousRecording can find.
        /// </summary>
        public void CreateNewRecordingWorkingDirectory(IRecordingDetails recordingDetails, DeviceSettings deviceSettings)
        {
            lock (_recordingWorkingDirectoryLock)
            {
                _assertNoCurrentRecordingWorkingDirectory();
                _assertUserSettingsExist();
                string tempDirectoryPath = _fileSystem.Directory.CreateTempSubdirectory().FullName;
                _controlSuitePathsService.SetTimeStamp();

                var vcaxFile = _recordingFileService.CreateVcaxFile(recordingDetails, deviceSettings, tempDirectoryPath);
                //get name and extension at the end of the path
                string vcaxFileName = Path.GetFileName(vcaxFile.GetPath());
                // Receives only the vcax file's name and extension, not its temp path.
                var recordingDetailsFile = _recordingFileService.CreateRecordingDetailsFile(recordingDetails, deviceSettings, tempDirectoryPath, vcaxFileName);

                var archiveFile = _recordingFileService.CreateArchiveFile(recordingDetails, deviceSettings, tempDirectoryPath);



                var userSettings = _userSettingsRepository.GetUserSettingsAsync().Result;
                userSettings.CurrentWorkingDirectoryPath = tempDirectoryPath;
                _userSettingsRepository.UpdateUserSettingsAsync(userSettings).Wait();
                _currentRecordingWorkingDirectory = new RecordingWorkingDirectory(_fileSystem, vcaxFile, recordingDetailsFile, archiveFile, tempDirectoryPath);
            }
        }

        /// <summary>
        /// Clears the saved path first and then disposes the directory, so recovery no longer looks
        /// for this folder once the call succeeds.
        /// </summary>
        public void DeleteCurrentRecordingWorkingDirectory()
        {
            lock (_recordingWorkingDirectoryLock)
            {
                _assertCurrentRecordingWorkingDirectoryExists();
                _assertUserSettingsExist();

                var userSettings = _userSettingsRepository.GetUserSettingsAsync().Result;
                userSettings.CurrentWorkingDirectoryPath = null;
                _userSettingsRepository.UpdateUserSettingsAsync(userSettings).Wait();

                _currentRecordingWorkingDirectory!.Dispose();
                _currentRecordingWorkingDirectory = null;
            }
        }
    }
}
