/*
 * Backs the ID text box that serves both sample and calibration recordings, storing its text in
 * SampleId on the shared IRecordingDetails. Its heading, watermark and warning text follow
 * IsSampleSelected, read at construction and updated on each SliderButtonChanged event. Edits are
 * validated, the warning recomputed and the value stored in that order; recording-state events
 * lock or unlock the box. The warning shows only when the box is editable, the text is invalid and
 * no recording is under way.
 */
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels
{
    public class SampleIDViewModel : IRecordingDetailsTextBoxViewModel
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        private IRecordingDetails _recordingDetails;
        private IRecordingDetailsValidityChecker _recordingDetailsValidityChecker;
        IRecordingTypeSliderViewModel _recordingTypeSliderButtonViewModel;

        public string Heading { get; private set; }
        public string TextBoxText 
        {
            get
            {
                return _recordingDetails.SampleId;
            }
            set
            {
                // The checker sees the incoming value before it is stored, so IsValid matches the
                // new text when the warning is computed.
                IsValid = _recordingDetailsValidityChecker.ValidateSampleId(value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValid)));
                IsValidationVisible = IsEnabled && !IsValid && _recordingDetails.CurrentRecordingState == RecordingState.NotInRecording;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValidationVisible)));
                // Stored only after both validity notices, then TextBoxText is announced with the
                // value read back from the details.
                _recordingDetails.SampleId = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextBoxText)));
            }
        }
        
        public string Watermark { get; private set; }
        public bool IsValid { get; set; } = false;
        public bool IsValidationVisible { get; set; } = false;
        public bool IsVisible { get; } = true;
        /// <summary>
        /// Fixed at 18 characters for both sample and calibration IDs.
        /// </summary>
        public int MaxCharacterLength { get; } = 18;
        public bool IsEnabled { get; private set; } = true;
        /// <summary>
        /// The initial "Required" is overwritten in the constructor, so the view only ever sees one
        /// of the two prompts.
        /// </summary>
        public string ValidationMessage { get; private set; } = "Required";

        public SampleIDViewModel(IRecordingDetails recordingDetails, IRecordingDetailsValidityChecker recordingDetailsValidityChecker)
        {
            _recordingDetails = recordingDetails;
            _recordingDetails.RecordingStateChanged += RecordingStateChanged;
            _recordingDetails.SliderButtonChanged += SliderButtonChangeHandler;
            _recordingDetailsValidityChecker = recordingDetailsValidityChecker;
            // Labels follow the selection at construction time; later switches arrive through
            // SliderButtonChangeHandler.
            Heading = _recordingDetails.IsSampleSelected ? "Sample ID" : "Calibration ID";
            Watermark = _recordingDetails.IsSampleSelected ? "Enter Sample ID" : "Enter Calibration ID";
            ValidationMessage = _recordingDetails.IsSampleSelected ? "Enter a Sample ID to start recording" : "Enter a Calibration ID to start recording";
        }

        /// <summary>
        /// On NotInRecording the warning is cleared first, but it is worked out again just below, so
        /// that final result is what counts.
        /// </summary>
        private void RecordingStateChanged(object? sender, EventArgs e)
        {

            switch (_recordingDetails.CurrentRecordingState)
            {
                case (RecordingState.NotInRecording):
                    IsEnabled = true; 
                    IsValidationVisible = false;
                    break;
                case (RecordingState.StartingRecording):
                case (RecordingState.RecordingInProgress):
                case (RecordingState.RecordingPaused):
                    IsEnabled = false; 
                    break;
            }
            // IsEnabled is settled before the warning line below, which reads it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));

            IsValidationVisible = IsEnabled && !IsValid && _recordingDetails.CurrentRecordingState == RecordingState.NotInRecording;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValidationVisible)));
        }

        /// <summary>
        /// Heading and Watermark come from the event argument while ValidationMessage reads
        /// IsSampleSelected from the details object; each of the three changes is announced on its
        /// own.
        /// </summary>
        private void SliderButtonChangeHandler(object? sender, bool isSampleSelected)
        {
            this.Heading = isSampleSelected ? "Sample ID" : "Calibration ID";
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Heading)));
            this.Watermark = isSampleSelected ? "Enter Sample ID" : "Enter Calibration ID";
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Watermark)));
            this.ValidationMessage = _recordingDetails.IsSampleSelected ? "Enter a Sample ID to start recording" : "Enter a Calibration ID to start recording";
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ValidationMessage)));
        }
    }
}
