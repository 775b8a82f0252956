/*
 * Presents an electrolyte-type combo box as a recording details field and enables or disables it
 * as the recording state changes.
 */
#region

using System.ComponentModel;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;

#endregion

namespace ControlSuiteApplication.ViewModels;

public class ElectrolyteTypeViewModel : IRecordingDetailsElectrolyteTypeComboBoxViewModel
{
    private IRecordingDetails _recordingDetails;

    public ElectrolyteTypeViewModel(
        IRecordingDetails recordingDetails,
        IElectrolyteTypeComboBoxViewModel electrolyteTypeComboBoxViewModel)
    {
        _recordingDetails = recordingDetails;
        _recordingDetails.RecordingStateChanged += RecordingStateChanged;

        // The combo box view model is kept as given; its selection is not read here.
        ElectrolyteTypeComboBoxViewModel = electrolyteTypeComboBoxViewModel;
    }

    /// <summary>
    /// Nothing in this class assigns IsValid, so it keeps its default of false unless it is set
    /// from outside.
    /// </summary>
    public bool IsValid { get; set; }

    public IElectrolyteTypeComboBoxViewModel ElectrolyteTypeComboBoxViewModel { get; }

    public string Heading { get; } = "Electrolyte";

    /// <summary>
    /// Starts enabled, unlike the numeric fields, and has no sample-mode handling.
    /// </summary>
    public bool IsEnabled { get; private set; } = true;

    public bool IsVisible { get; } = true;

    public event PropertyChangedEventHandler? PropertyChanged;

    private void RecordingStateChanged(object? sender, EventArgs e)
    {
        // States not listed here leave IsEnabled as it was, so the field stays locked until the
        // recording is paused or ends.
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

        // Raised after every state event, including unlisted states where IsEnabled did not
        // change.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
    }
}
