/*
 * Exposes the mean particle diameter of a recording as an editable whole-number field, converting
 * the decimal the user enters to the nullable int held in the shared recording details. It follows
 * the same pattern as the concentration field. The slider event switches sample mode, which stores
 * 0 and shows an empty, dimmed, disabled field, and the recording-state event locks or reopens the
 * field. The value setter and both handlers recompute whether the error is shown and raise
 * PropertyChanged.
 */
#region

using System.ComponentModel;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;

#endregion

namespace ControlSuiteApplication.ViewModels;

public class ParticleSizeViewModel : IRecordingDetailsNumericUpDownViewModel
{
    private IRecordingDetails _recordingDetails;
    private IRecordingDetailsValidityChecker _recordingDetailsValidityChecker;

    public ParticleSizeViewModel(
        IRecordingDetails recordingDetails,
        IRecordingDetailsValidityChecker recordingDetailsValidityChecker)
    {
        _recordingDetails = recordingDetails;
        _recordingDetailsValidityChecker = recordingDetailsValidityChecker;

        _recordingDetails.SliderButtonChanged += SliderButtonChangeHandler;

        _recordingDetails.RecordingStateChanged += RecordingStateChanged;
    }

    public string Heading { get; } = "Mean Particle Size";

    public bool IsVisible { get; } = true;

    public bool IsEnabled { get; private set; }

    public bool IsDimmed => _recordingDetails.IsSampleSelected;

    public decimal? NumericValue
    {
        // Sample mode shows an empty field whatever diameter is stored.
        get => _recordingDetails.IsSampleSelected
            ? null
            : (decimal?)_recordingDetails.ParticleDiameter;

        set
        {
            // The relational pattern fails for null before the cast can run. Examples: 250 gives
            // 250, while 250.5 is not whole and 3E+10 exceeds int.MaxValue, so both become null
            // and are validated and stored as null.
            var intValue = value is >= int.MinValue
                           && value <= int.MaxValue
                           && value == decimal.Truncate((decimal)value)
                ? (int?)value
                : null;

            IsValid = _recordingDetails.IsSampleSelected
                || _recordingDetailsValidityChecker.ValidateSize(intValue);


            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValid)));

            IsValidationVisible = IsEnabled
                && !IsValid
                && _recordingDetails.CurrentRecordingState == RecordingState.NotInRecording;

            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(
                    nameof(IsValidationVisible))
            );

            // Stored after validation, so an invalid or fractional entry still replaces the
            // previous diameter.
            _recordingDetails.ParticleDiameter = intValue;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumericValue)));
        }
    }

    public bool IsValidationVisible { get; set; }

    public string Watermark { get; } = "Mean Particle Size (nm)";

    /// <summary>
    /// Marks the numeric field as integer-only, overriding the interface default of false.
    /// </summary>
    public bool IsInteger { get; } = true;

    public bool IsValid { get; set; } = true;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string ValidationMessage { get; } = "Enter a Mean Particle Size to start recording";

    private void SliderButtonChangeHandler(
        object? sender,
        bool isSampleSelected)
    {

        if (isSampleSelected)
        {
            // Assigning through the setter stores 0 and recomputes IsValid while IsEnabled still
            // holds its old value, so the visibility is recomputed below.
            NumericValue = 0m;
            IsEnabled = false;
        }
        else
        {
            // Leaving sample mode clears the stored diameter, so a new one has to be entered.
            NumericValue = null;
            IsEnabled = true;
        }

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDimmed)));

        IsValidationVisible = IsEnabled
            && !IsValid
            && _recordingDetails.CurrentRecordingState == RecordingState.NotInRecording;

        PropertyChanged?.Invoke(
            this,
            new PropertyChangedEventArgs(
                nameof(IsValidationVisible))
        );
    }

    private void RecordingStateChanged(
        object? sender,
        EventArgs e)
    {
        // Unlisted states keep the IsEnabled chosen by the slider handler.
        switch (_recordingDetails.CurrentRecordingState)
        {
            case RecordingState.NotInRecording:
            case RecordingState.RecordingPaused:
                // NotInRecording and RecordingPaused reopen the field only outside sample mode.
                IsEnabled = !_recordingDetails.IsSampleSelected;
                break;

            case RecordingState.Saving:
            case RecordingState.RecordingInProgress:
            case RecordingState.RecordingDisconnect:
                IsEnabled = false;
                break;
        }

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
        
        // A paused recording can enable the field, but its error stays hidden because only
        // NotInRecording passes this test.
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
