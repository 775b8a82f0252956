/*
 * Connects a whole-number dilution entry to the shared recording details. The NumericValue setter
 * converts the entered decimal, asks the validity checker, raises IsValid and IsValidationVisible,
 * then writes the value and raises NumericValue. A recording-state handler locks or unlocks the
 * field and recomputes whether its error shows. The getter reads straight from the shared details.
 */
#region

using System.ComponentModel;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;

#endregion

namespace ControlSuiteApplication.ViewModels;

/// <summary>
/// Whole-number dilution field, locked while a run is active.
/// </summary>
public class DilutionViewModel : IRecordingDetailsNumericUpDownViewModel
{
    private IRecordingDetails _recordingDetails;
    private IRecordingDetailsValidityChecker _recordingDetailsValidityChecker;
    
    public DilutionViewModel(
        IRecordingDetails recordingDetails,
        IRecordingDetailsValidityChecker recordingDetailsValidityChecker)
    {
        _recordingDetails = recordingDetails;
        _recordingDetailsValidityChecker = recordingDetailsValidityChecker;

        // The field starts enabled and learns about runs only through this event, so IsEnabled
        // reflects the last state event raised after construction.
        _recordingDetails.RecordingStateChanged += RecordingStateChanged;
    }

    public bool IsValidationVisible { get; set; }

    public decimal? NumericValue
    {
        // Widens the stored int? to decimal?, so a stored 4 reads as 4 and a stored null reads as
        // an empty box.
        get => (decimal?)_recordingDetails.Dilution;

        set
        {
            // Fractional or out-of-range input becomes null rather than being rounded, e.g. 2.5
            // stores null and fails validation; 3.0 stores 3.
            var intValue = value is >= int.MinValue
                           && value <= int.MaxValue
                           && value == decimal.Truncate((decimal)value)
                ? (int?)value
                : null;

            // IsValid starts false, so this field counts as invalid until a value is first set.
            IsValid = _recordingDetailsValidityChecker.ValidateDilution(intValue);

            // Raised before the model is written, so a listener recounting validity already sees
            // the new IsValid.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValid)));

            // The error shows only when the field is editable, invalid and no run has started. For
            // example, an invalid value entered while paused has IsEnabled true, but the state is
            // RecordingPaused, so the error stays hidden.
            IsValidationVisible = IsEnabled
                && !IsValid
                && _recordingDetails.CurrentRecordingState == RecordingState.NotInRecording;

            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(
                    nameof(IsValidationVisible))
            );

            // Stores the converted value even when invalid, so the model may hold null.
            _recordingDetails.Dilution = intValue;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumericValue)));
        }
    }

    public bool IsValid { get; set; }

    public string Heading { get; } = "Dilution";
    
    public bool IsVisible { get; } = true;
    
    /// <summary>
    /// Starts true, so the field is editable before any state event arrives.
    /// </summary>
    public bool IsEnabled { get; private set; } = true;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string ValidationMessage { get; } = "Enter a Dilution greater than 0 to start recording";

    public string Watermark { get; } = "Enter Dilution";

    public bool IsInteger { get; } = true;

    private void RecordingStateChanged(object? sender, EventArgs e)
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

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
        
        // Recomputed after IsEnabled, so locking the field also hides its error, and a return to
        // NotInRecording shows again an error left by earlier input.
        IsValidationVisible = IsEnabled
            && !IsValid
            && _recordingDetails.CurrentRecordingState == RecordingState.NotInRecording;

        PropertyChanged?.Invoke(
            this,
            new PropertyChangedEventArgs(
                nameof(IsValidationVisible))
        );
    }
}
