/*
 * Backs the investigation-name text box by reading and writing InvestigationName on a shared
 * IRecordingDetails, so the text itself lives in that object rather than here. Each edit is
 * checked by the validity checker, the warning flag is recomputed and then the value is stored,
 * with a PropertyChanged notice after each step. Recording-state changes raised by the same
 * details object lock or unlock the box and recompute the warning from the last IsValid result.
 */
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using System;
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels
{
    public class InvestigationNameViewModel : IRecordingDetailsTextBoxViewModel
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        private IRecordingDetails _recordingDetails;
        private IRecordingDetailsValidityChecker _recordingDetailsValidityChecker;

        public bool IsValidationVisible { get; set; } = false;
        public int MaxCharacterLength { get; }

        public string TextBoxText 
        {
            get
            {
                return _recordingDetails.InvestigationName;
            }
            set
            {
                // Validation runs on the incoming value before it is stored, so IsValid already
                // describes the new text when the warning is worked out below.
                IsValid = _recordingDetailsValidityChecker.ValidateInvestigationName(value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValid)));
                // The warning shows only while the box is editable, the text is invalid and the
                // state is NotInRecording; in any other state it stays hidden even for invalid text.
                IsValidationVisible = IsEnabled && !IsValid && _recordingDetails.CurrentRecordingState == RecordingState.NotInRecording;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValidationVisible)));
                // The value reaches the shared details only after the warning notices; the getter
                // reads it back from there, so the TextBoxText notice reports the stored text.
                _recordingDetails.InvestigationName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextBoxText)));
            }
        }

        /// <summary>
        /// Starts false, so a return to NotInRecording before any text is entered shows the
        /// warning: IsEnabled true, !IsValid true and state NotInRecording gives true.
        /// </summary>
        public bool IsValid { get; set; } = false;
        public string Heading { get; } = "Investigation Name";
        public bool IsVisible { get; } = true;
        public bool IsEnabled { get; private set; } = true;
        public string ValidationMessage { get; } = "Enter an Investigation Name to start recording";
        public string Watermark { get; } = "Enter Investigation Name";

        public InvestigationNameViewModel(IRecordingDetails recordingDetails, IRecordingDetailsValidityChecker recordingDetailsValidityChecker)
        {
            _recordingDetails = recordingDetails;
            _recordingDetailsValidityChecker = recordingDetailsValidityChecker;
            // The box starts enabled whatever the current state is; only state changes raised
            // after this subscription update IsEnabled.
            _recordingDetails.RecordingStateChanged += RecordingStateChanged;
        }

        /// <summary>
        /// Locks the box from StartingRecording to RecordingPaused and unlocks it on NotInRecording. Other states keep
        /// the current IsEnabled, then the warning is worked out again.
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
            // IsEnabled is settled before the warning is recomputed, because the warning formula
            // reads it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));

            IsValidationVisible = IsEnabled && !IsValid && _recordingDetails.CurrentRecordingState == RecordingState.NotInRecording;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValidationVisible)));
        }
    }
}
