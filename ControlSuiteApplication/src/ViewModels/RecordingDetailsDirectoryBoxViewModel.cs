/*
 * Lets the user pick an output folder for a recording and keeps its validity flag. BrowseCommand
 * opens a folder dialog through the window manager and sends any chosen path through the
 * DirectoryPath setter. That setter writes the path to the shared recording details and runs the
 * validity checker. A recording-state handler enables the box only when no run is active or the
 * run is paused.
 */
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteInfrastructure.Services;
using ReactiveUI;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Input;

namespace ControlSuiteApplication.ViewModels;

/// <summary>
/// Output folder picker; the chosen path is written straight into the shared recording details.
/// </summary>
public class RecordingDetailsDirectoryBoxViewModel : IRecordingDetailsDirectoryBoxViewModel
{
    private IWindowManager _windowManager;
    private IRecordingDetails _recordingDetails;
    private IRecordingDetailsValidityChecker _recordingDetailsValidityChecker;

    public RecordingDetailsDirectoryBoxViewModel(
        IWindowManager windowManager,
        IRecordingDetails recordingDetails,
        IRecordingDetailsValidityChecker recordingDetailsValidityChecker)
    {
        _windowManager = windowManager;
        _recordingDetails = recordingDetails;
        _recordingDetailsValidityChecker = recordingDetailsValidityChecker;

        // Going through DirectoryPath rather than writing the model directly keeps IsValid and the
        // change notifications in step with the chosen path.
        BrowseCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            var selectedPath = await _windowManager.OpenFolderDirectoryPickerAsync();

            // A null or empty result is treated as a cancelled dialog and keeps the previous path.
            if (!string.IsNullOrEmpty(selectedPath))
            {
                DirectoryPath = selectedPath;
            }

            return;
        });

        _recordingDetails.RecordingStateChanged += RecordingStateChanged;
    }

    public ICommand BrowseCommand { get; }

    public string DirectoryPath
    {
        // Reads the model on each access, so the box shows whatever path the shared details
        // currently hold.
        get => _recordingDetails.OutputDirectoryPath;

        set
        {
            // The path is stored before validation, so an invalid path is kept and only flagged.
            _recordingDetails.OutputDirectoryPath = value;

            // IsValid starts true and changes only here, so the box counts as valid until a path
            // is first set, even if the stored path would fail the check.
            IsValid = _recordingDetailsValidityChecker.ValidateOutputDirectory(value);

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DirectoryPath)));

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValid)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsEnabled { get; private set; } = true;

    public string Heading { get; } = "Output Directory";

    public string Watermark { get; } = "Select output directory";

    public bool IsValid { get; set; } = true;

    private void RecordingStateChanged(
        object? sender,
        EventArgs e)
    {
        // Unlisted states leave IsEnabled unchanged.
        switch (_recordingDetails.CurrentRecordingState)
        {
            case RecordingState.NotInRecording:
            case RecordingState.RecordingPaused:
                IsEnabled = true;
                break;

            case RecordingState.Saving:
            case RecordingState.RecordingInProgress:
            case RecordingState.RecordingDisconnect:
                IsEnabled = false;
                break;
        }

        // Only IsEnabled is raised here, on every state event. Unlike the numeric fields, this box
        // has no validation-visibility flag to recompute.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
    }
}
