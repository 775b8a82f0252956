/*
 * Feeds blockade magnitudes from the shared trace analysis state to a histogram view and asks that
 * view to redraw on a timer. The constructor registers the instance three times with the plot
 * synchronisation service and hooks device connection and settings events. Nothing is collected
 * until Start subscribes to BlockadeAdded and starts the timer, and Pause undoes both. Clearing
 * goes through ResetRequested, which is suppressed while the recording is in RecordingPaused. A
 * connection change also refreshes IsDisconnected and notifies the view.
 */
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Enums;
using ControlSuiteDomain.ValueObjects;
using System;
using System.ComponentModel;
using System.Timers;
using Timer = System.Timers.Timer;

namespace ControlSuiteApplication.ViewModels.BlockadeMagnitudePlot
{
    public class BlockadeMagnitudePlotViewModel : IBlockadeMagnitudePlotViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ResetRequested;
        public event EventHandler RenderRequested;
        public event EventHandler<double> BlockadeMagnitudePointAdded;

        // View Bindings
        public string PlotTitle { get; } = "Magnitude";
        public string PlotXLabel { get; } = "Blockade Magnitude [nA]";
        public string PlotYLabel { get; } = "Blockade Count";
        /// <summary>
        /// Fixed histogram and axis settings for the view; they are get-only, so they never change,
        /// and the two minimum values stay at 0.
        /// </summary>
        public int BinCount { get; } = 10;
        public double PlotLimitFactor { get; } = 1.25;
        public int MaximumBlockadeCount { get; } = 20;
        public int MinimumBlockadeCount { get; }
        public double MaximumBlockadeMagnitude { get; } = 1.0;
        public double MinimumBlockadeMagnitude { get; }
        public bool IsDisconnected { get; private set; }

        /// <summary>
        /// Read only when the timer is built, so changing this field afterwards leaves the tick
        /// interval at 100 ms.
        /// </summary>
        private double _renderTimerInterval = 100; // in ms

        private Timer _renderTimer;

        private readonly IDevice _device;

        private IRecordingDetails _recordingDetails;

        private readonly TraceAnalysisState _traceAnalysisState;

        /// <summary>
        /// With no SynchronizingObject set, System.Timers.Timer raises Elapsed on a thread-pool
        /// thread, so RenderRequested handlers may run off the UI thread.
        /// </summary>
        private void _renderTimerElapsed(object sender, ElapsedEventArgs e) => RenderRequested?.Invoke(this, EventArgs.Empty);

        public BlockadeMagnitudePlotViewModel(TraceAnalysisState traceAnalysisState, IPlotSynchronisationService plotSynchronisationService, IDevice device, IRecordingDetails recordingDetails)
        {
            _device = device;
            _device.ConnectionStatusChanged += _deviceConnectionStatusChanged;
            _device.DeviceSettingsChanged += _onDeviceSettingsChanged;

            _recordingDetails = recordingDetails;

            plotSynchronisationService.Register(this);
            plotSynchronisationService.RegisterAsPauseOnRecordingPause(this);
            plotSynchronisationService.RegisterAsPauseOnInvalidBlockadeRate(this);
            // The timer is created stopped and only starts ticking once Start is called.
            _renderTimer = new Timer(_renderTimerInterval);
            _renderTimer.Elapsed += _renderTimerElapsed;

            _traceAnalysisState = traceAnalysisState;

            // Set once here without a PropertyChanged notification; later changes come only from
            // the connection handler.
            IsDisconnected = _device.ConnectionState != ConnectionStatusType.Connected;

        }


        private void _deviceConnectionStatusChanged(object sender, ConnectionStatusType e)
        {
            // Reset runs before the flag is updated, and it raises nothing while the recording is
            // in RecordingPaused.
            Reset();
            IsDisconnected = _device.ConnectionState != ConnectionStatusType.Connected;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDisconnected)));
        }

        private void _onDeviceSettingsChanged(object sender, DeviceSettings newSettings)
        {
            if (_recordingDetails.CurrentRecordingState == RecordingState.RecordingPaused) return;
            ResetRequested?.Invoke(this, EventArgs.Empty);
        }

        private void _onBlockadeAdded(object sender, Blockade blockade) => BlockadeMagnitudePointAdded?.Invoke(this, blockade.BlockadeMagnitude_nA);

        public void Pause()
        {
            _traceAnalysisState.BlockadeAdded -= _onBlockadeAdded;
            _renderTimer.Stop();
        }

        public void Start()
        {
            // Removing first makes Start idempotent: removing a handler that is not subscribed is
            // a no-op, so repeated calls leave exactly one subscription and one magnitude event
            // per blockade.
            _traceAnalysisState.BlockadeAdded -= _onBlockadeAdded;
            _traceAnalysisState.BlockadeAdded += _onBlockadeAdded;
            _renderTimer.Start();
        }

        public void Reset()
        {
            if (_recordingDetails.CurrentRecordingState != RecordingState.RecordingPaused) ResetRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
