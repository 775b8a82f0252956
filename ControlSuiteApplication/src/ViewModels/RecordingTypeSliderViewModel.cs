/*
 * Backs the sample/calibration toggle, storing the choice in IsSampleSelected on the shared
 * IRecordingDetails. The two commands set it true or false, and recording-state events enable or
 * disable the toggle.
 */
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ReactiveUI;
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace ControlSuiteApplication.ViewModels
{
    public class RecordingTypeSliderViewModel : IRecordingTypeSliderViewModel
    {
        private IRecordingDetails _recordingDetails;
        public ICommand SampleButtonClick { get; }
        public ICommand CalibrationButtonClick { get; }
        public string SampleButtonText { get; } = "Sample";
        public string CalibrationButtonText { get; } = "Calibration";
        public event PropertyChangedEventHandler? PropertyChanged;

        public RecordingTypeSliderViewModel(IRecordingDetails recordingDetails)
        {
            _recordingDetails = recordingDetails;

            // ReactiveCommand wraps the lambda so the button can bind it as an ICommand; each
            // click writes through the private setter below.
            SampleButtonClick = ReactiveCommand.Create(() =>
            {
                IsSampleSelected = true;
            });

            CalibrationButtonClick = ReactiveCommand.Create(() =>
            {
                IsSampleSelected = false;
            });

            _recordingDetails.RecordingStateChanged += RecordingStateChanged;

        }

        public bool IsSampleSelected 
        {
            get
            {
                return _recordingDetails.IsSampleSelected;
            }
            // Private so only the two commands change the selection; the value goes into the
            // shared details, which other field view models read.
            private set
            {
                _recordingDetails.IsSampleSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSampleSelected)));
            }
        }

        /// <summary>
        /// Starts true whatever the recording state is at construction; only later state events
        /// change it.
        /// </summary>
        public bool IsEnabled { get; private set; } = true;

        /// <summary>
        /// StartingRecording, Saving and Cancelling match no case, so IsEnabled keeps its last
        /// value, yet the IsEnabled notice is still raised.
        /// </summary>
        private void RecordingStateChanged(object? sender, EventArgs e)
        {
            switch(_recordingDetails.CurrentRecordingState)
            {
                case (RecordingState.NotInRecording):
                    IsEnabled = true; break;
                case (RecordingState.RecordingInProgress):
                    IsEnabled = false; break;
                case (RecordingState.RecordingPaused):
                    IsEnabled = false; break;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
        }
    }
}
