/*
 * Feeds a blockade-count-over-time plot. Each blockade reported by the trace analysis state
 * becomes a point pairing the plot's elapsed time with the total number of blockades so far, and a
 * 100 ms timer asks the view to redraw at the current elapsed time. Elapsed time is a running
 * total plus the time since the last resume, frozen while paused. Start, Pause and Reset control
 * that clock. Connection changes and device settings changes reset the clock and ask the view to
 * clear, except while a recording is being saved.
 */
using System;
using System.ComponentModel;
using System.Timers;
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using Timer = System.Timers.Timer;

using ReactiveUI;

namespace ControlSuiteApplication.ViewModels.BlockadeCountPlot
{
    public class BlockadeCountPlotViewModel : IBlockadeCountPlotViewModel, INotifyPropertyChanged
    {
        private IDevice _device;
        private IRecordingDetails _recordingDetails;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so RenderRequested handlers
        /// run off the UI thread.
        /// </summary>
        private System.Timers.Timer _renderTimer;
        private readonly TraceAnalysisState _traceAnalysisState;
        private readonly IPlotSynchronisationService _plotSynchronisationService;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ResetRequested;
        public event EventHandler<Tuple<TimeSpan, int>> BlockadeAdded;
        public event EventHandler<TimeSpan> RenderRequested;

        public bool IsDisconnected { get; private set; }
        private double _renderTimerInterval = 100; //ms
        public string PlotTitle { get; } = "Blockade Rate";
        public string PlotXLabel { get; } = "Time [s]";
        public string PlotYLabel { get; } = "Blockade Count";
        
        public BlockadeCountPlotViewModel(
            IDevice device, 
            TraceAnalysisState traceAnalysisState,
            IPlotSynchronisationService plotSynchronisationService,
            IRecordingDetails recordingDetails, 
            IButtonViewModelFactory buttonViewModelFactory)
        {
            _device = device;
            _device.ConnectionStatusChanged += _deviceConnectionStatusChanged;
            _device.DeviceSettingsChanged += _onDeviceSettingsChanged;
            _plotSynchronisationService = plotSynchronisationService;
            // The timer is created but not started here; rendering and blockade handling only
            // begin once Start is called.
            _plotSynchronisationService.Register(this);
            _plotSynchronisationService.RegisterAsPauseOnRecordingPause(this);
            _plotSynchronisationService.RegisterAsPauseOnInvalidBlockadeRate(this);
            _recordingDetails = recordingDetails;
            _renderTimer = new Timer(_renderTimerInterval);
            _renderTimer.Elapsed += _renderTimerElapsed;
            
            _traceAnalysisState = traceAnalysisState;
            IsDisconnected = _device.ConnectionState != ControlSuiteDomain.ValueObjects.ConnectionStatusType.Connected;
        }

        private void _deviceConnectionStatusChanged(object sender, ControlSuiteDomain.ValueObjects.ConnectionStatusType e)
        {
            Reset();
            IsDisconnected = _device.ConnectionState != ControlSuiteDomain.ValueObjects.ConnectionStatusType.Connected;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDisconnected)));
        }

        /// <summary>
        /// While saving, settings changes are ignored, so the plot of the recording being saved is
        /// not cleared.
        /// </summary>
        private void _onDeviceSettingsChanged(object sender, DeviceSettings newSettings)
        {
            if (_recordingDetails.CurrentRecordingState ==
                ControlSuiteDomain.Enums.RecordingState.Saving)
            {
                return;
            }
            Reset();
            ResetRequested?.Invoke(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Holds the time accumulated up to the last pause; _lastResumeTime marks when the clock
        /// was last started or reset, and _elapsedAtPaused is the value frozen by Pause.
        /// </summary>
        private TimeSpan _realElapsedPlottingTime;
        private TimeSpan _elapsedAtPaused;
        private DateTime _lastResumeTime;
        private bool _isPaused;
        
        /// <summary>
        /// Example: 12 s accumulated before a pause and a resume 3 s ago give 15 s.
        /// </summary>
        private TimeSpan _liveElapsed() =>
            _realElapsedPlottingTime + (DateTime.Now - _lastResumeTime);
        
        private TimeSpan _currentElapsed() =>
            _isPaused ? _elapsedAtPaused : _liveElapsed();
        
        private void _renderTimerElapsed(object sender, ElapsedEventArgs e)
        {
            RenderRequested?.Invoke(this, _currentElapsed());
        }

        private void _blockadeAdded(object sender, Blockade blockade)
        {
            // The count is the size of the whole Blockades collection when the event fires, so the
            // y value is cumulative; the fifth blockade at 4.2 s gives (4.2 s, 5).
            var addedBlockade = new Tuple<TimeSpan, int>(_currentElapsed(), _traceAnalysisState.Blockades.Count);
            BlockadeAdded?.Invoke(this, addedBlockade);
        }

        /// <summary>
        /// Elapsed time is captured before _isPaused is set; a second Pause then returns the
        /// already frozen value, so pausing twice keeps the same time. Copying it into
        /// _realElapsedPlottingTime lets the next Start continue from there.
        /// </summary>
        public void Pause()
        {
            _elapsedAtPaused = _currentElapsed();
            _realElapsedPlottingTime = _elapsedAtPaused;
            _isPaused = true;
            _renderTimer.Stop();
            _traceAnalysisState.BlockadeAdded -= _blockadeAdded;
        }

        public void Start()
        {
            _lastResumeTime = DateTime.Now;
            _isPaused = false;
            _renderTimer.Start();
            // Unsubscribing before subscribing leaves a single handler even if Start is called
            // twice, so each blockade is reported once.
            _traceAnalysisState.BlockadeAdded -= _blockadeAdded;
            _traceAnalysisState.BlockadeAdded += _blockadeAdded;
        }

        /// <summary>
        /// Does nothing while saving. Otherwise it zeroes the clock but leaves _isPaused as it is:
        /// if the plot is paused, the frozen value becomes zero and counting resumes from zero on
        /// the next Start.
        /// </summary>
        public void Reset()
        {
            if (_recordingDetails.CurrentRecordingState !=
                ControlSuiteDomain.Enums.RecordingState.Saving)
            {
                _realElapsedPlottingTime = TimeSpan.Zero;
                _lastResumeTime = DateTime.Now;
                _elapsedAtPaused = TimeSpan.Zero;
                ResetRequested?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
