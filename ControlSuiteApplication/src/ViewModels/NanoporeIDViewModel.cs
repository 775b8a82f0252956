/*
 * Backs the chip ID text box, keeping its text in the NanoporeId of a shared IRecordingDetails. A
 * setter call validates the new text, updates the warning and then stores the value, notifying
 * after each step. State-change events from the same details object set whether the box can be
 * edited and recompute the warning.
 */
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using System;
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels
{
    public class NanoporeIDViewModel : IRecordingDetailsTextBoxViewModel
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        private IRecordingDetails _recordingDetails;
        private IRecordingDetailsValidityChecker _recordingDetailsValidityChecker;

        public int MaxCharacterLength { get; }

        public string TextBoxText
        {
            get
            {
                return _recordingDetails.NanoporeId;
            }
            set
            {
                // The checker judges the new value before it is written, so IsValid and the
                // warning below both describe the incoming text.
                IsValid = _recordingDetailsValidityChecker.ValidateNanoporeId(value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValid)));
                // The warning needs an editable box, invalid text and the NotInRecording state all at once.
                IsValidationVisible = IsEnabled && !IsValid && _recordingDetails.CurrentRecordingState == RecordingState.NotInRecording;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValidationVisible)));
                // The details object is updated last, after both validity notices have gone out.
                _recordingDetails.NanoporeId = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextBoxText)));
            }
        }

        /// <summary>
        /// Stays false until text is first set, so a move to NotInRecording with no text yet
        /// entered shows the warning.
        /// </summary>
        public bool IsValid { get; set; } = false;
        public bool IsValidationVisible { get; set; } = false;
        public string Heading { get; } = "Chip ID";
        public bool IsVisible { get; } = true;
        public bool IsEnabled { get; private set; } = true;
        public string Watermark { get; } = "Enter Chip ID";
        public string ValidationMessage { get; } = "Enter a Chip ID to start recording";

        public NanoporeIDViewModel(IRecordingDetails recordingDetails, IRecordingDetailsValidityChecker recordingDetailsValidityChecker)
        {
            _recordingDetails = recordingDetails;
            _recordingDetailsValidityChecker = recordingDetailsValidityChecker;
            // Only states raised after construction are handled; IsEnabled begins as true without
            // reading the current state.
            _recordingDetails.RecordingStateChanged += RecordingStateChanged;
        }

        /// <summary>
        /// Editing is blocked from StartingRecording to RecordingPaused. States not listed leave IsEnabled unchanged.
        /// </summary>
        private void RecordingStateChanged(object? sender, EventArgs e)
        {

            switch (_recordingDetails.CurrentRecordingState)
            {
                case (RecordingState.NotInRecording):
                    IsEnabled = true; break;
                case (RecordingState.StartingRecording):
                case (RecordingState.RecordingInProgress):
                case (RecordingState.RecordingPaused):
                    IsEnabled = false; break;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));

            // Recomputed after IsEnabled so a lock always hides the warning; e.g. RecordingPaused
            // gives IsEnabled false and so no warning even for empty text.
            IsValidationVisible = IsEnabled && !IsValid && _recordingDetails.CurrentRecordingState == RecordingState.NotInRecording;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValidationVisible)));
        }
    }
}
