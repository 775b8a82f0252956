/*
 * Feeds the runtime indicator. Value shows elapsed session time, refreshed on each timer tick, and
 * IsActive and IsPaused follow the recording state. The two sources are independent: state changes
 * never touch Value, and ticks never touch the flags.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;

namespace ControlSuiteApplication.ViewModels
{
    public class RunTimeDeviceControlViewModel : ITextWithIndicatorViewModel, INotifyPropertyChanged
    {
        private IRecordingDetails _recordingDetails;

        public string Heading { get; } = "RUNTIME";
        public string Value { get; private set; } = "00:00";
        public bool IsActive { get; private set; }
        public bool IsPaused { get; private set; }


        public RunTimeDeviceControlViewModel(IRecordingDetails recordingDetails)
        {
            _recordingDetails = recordingDetails;
            _recordingDetails.RecordingStateChanged += _currentStateChangedEventHandler;
           
            _recordingDetails.CurrentSessionTimer.TickPeriodElapsed += (sender, args) =>
            {
                // The escaped colon makes it literal, and "mm" is only the minutes component of
                // the TimeSpan, so 1 h 2 min 5 s displays as "02:05".
                Value = _recordingDetails.CurrentSessionTimer.ElapsedTime.ToString("mm\\:ss");
                PropertyChanged?.Invoke(this, new(nameof(Value)));
            };
        }

        /// <summary>
        /// Raises notifications for both flags on every state change, whether they changed or not.
        /// </summary>
        public void _currentStateChangedEventHandler(object? sender, EventArgs e)
        {
            switch (_recordingDetails.CurrentRecordingState)
            {
                // Saving stops the indicator but keeps the last elapsed time shown.
                case RecordingState.Saving:
                    IsActive = false;
                    IsPaused = false;
                    break;
                case RecordingState.StartingRecording:
                    IsActive = true;
                    IsPaused = false;
                    break;
                case RecordingState.RecordingInProgress:
                    IsActive = true;
                    IsPaused = false;
                    break;
                case RecordingState.RecordingPaused:
                    IsActive = false;
                    IsPaused = true;
                    break;
                // NotInRecording and any other unlisted state turn both indicators off.
                default:
                    IsActive = false;
                    IsPaused = false;
                    break;
            }
            PropertyChanged?.Invoke(this, new(nameof(IsActive)));
            PropertyChanged?.Invoke(this, new(nameof(IsPaused)));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
