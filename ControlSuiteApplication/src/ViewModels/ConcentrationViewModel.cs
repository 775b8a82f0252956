/*
 * Exposes a recording's raw concentration as an editable nullable decimal, converting to and from
 * the double held in the shared recording details. Two events from the recording details drive it.
 * The slider event switches sample mode, which stores 0 and shows an empty, dimmed, disabled
 * field. The recording-state event locks or reopens the field. The value setter and both handlers
 * recompute whether the error is shown and raise PropertyChanged for the properties they touch.
 */
#region

using System.ComponentModel;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;

#endregion

namespace ControlSuiteApplication.ViewModels;

public class ConcentrationViewModel : IRecordingDetailsNumericUpDownViewModel
{
    private IRecordingDetails _recordingDetails;
    private IRecordingDetailsValidityChecker _recordingDetailsValidityChecker;

    public ConcentrationViewModel(
        IRecordingDetails recordingDetails,
        IRecordingDetailsValidityChecker recordingDetailsValidityChecker)
    {
        _recordingDetails = recordingDetails;
        _recordingDetailsValidityChecker = recordingDetailsValidityChecker;

        // Both subscriptions are made here and never removed in this class, so the view model
        // keeps following the recording details for as long as they raise events.
        _recordingDetails.SliderButtonChanged += SliderButtonChangeHandler;

        _recordingDetails.RecordingStateChanged += RecordingStateChanged;
    }

    /// <summary>
    /// Starts false, so the field is disabled until a slider or recording-state event first decides
    /// otherwise.
    /// </summary>
    public bool IsEnabled { get; private set; }

    public bool IsDimmed => _recordingDetails.IsSampleSelected;

    public decimal? NumericValue
    {
        // Sample mode shows an empty field whatever concentration is stored; the slider handler
        // stores 0 in that mode.
        get => _recordingDetails.IsSampleSelected
            ? null
            : (decimal?)_recordingDetails.RawConcentration;

        set
        {
            var newConcentration = (double?)value;

            // Validity is decided before the value is stored, and an invalid value is still
            // written to the recording details.
            IsValid = _recordingDetails.IsSampleSelected
                || _recordingDetailsValidityChecker.ValidateConcentration(newConcentration);

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValid)));

            // Errors show only in NotInRecording; during or after a run the field stays quiet even when
            // invalid.
            IsValidationVisible = IsEnabled
                && !IsValid
                && _recordingDetails.CurrentRecordingState == RecordingState.NotInRecording;

            PropertyChanged?.Invoke(
                this,
                new PropertyChangedEventArgs(
                    nameof(IsValidationVisible))
            );

            _recordingDetails.RawConcentration = newConcentration;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumericValue)));
        }
    }
    public bool IsValidationVisible { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;
    
    public string Heading { get; } = "Raw Concentration";

    public bool IsVisible { get; } = true;

    public string Watermark { get; } = "Raw Concentration";

    /// <summary>
    /// Scientific format with up to three decimals: 1500000 displays as 1.5E+6 and 0.00025 as
    /// 2.5E-4.
    /// </summary>
    public string NumberFormat { get; } = "0.###E+0";

    public bool IsValid { get; set; } = true;

    public string ValidationMessage { get; } = "Enter a Raw Concentration to start recording";

    private void SliderButtonChangeHandler(
        object? sender, 
        bool isSampleSelected)
    {
        if (isSampleSelected)
        {
            // The setter runs while IsEnabled still holds its old value, so IsValidationVisible is
            // recomputed further down once IsEnabled is updated.
            NumericValue = 0m;
            IsEnabled = false;
        }
        else
        {
            // Leaving sample mode clears the stored concentration, so a new one has to be entered.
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
        // Any unlisted state keeps the last IsEnabled, which the slider handler decides.
        switch (_recordingDetails.CurrentRecordingState)
        {
            case RecordingState.NotInRecording:
            case RecordingState.RecordingPaused:
                // NotInRecording and RecordingPaused reopen the field only when it is not in sample mode.
                IsEnabled = !_recordingDetails.IsSampleSelected;
                break;

            case RecordingState.Saving:
            case RecordingState.RecordingInProgress:
            case RecordingState.RecordingDisconnect:
                IsEnabled = false;
                break;
        }

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));

        // In RecordingPaused the field can be enabled, yet only NotInRecording passes this test,
        // so its error stays hidden.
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
