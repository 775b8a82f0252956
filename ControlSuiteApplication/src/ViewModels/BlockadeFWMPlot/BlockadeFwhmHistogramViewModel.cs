/*
 * Feeds a histogram of blockade FWHM durations. For each blockade reported by the trace analysis
 * state, it takes the duration measured at magnitude factor 0.5, converts it from seconds to
 * milliseconds and raises it as a point, while a 100 ms timer asks the view to redraw. The plot
 * synchronisation service is handed this view model through the same three registrations as the
 * count plot. A threshold is derived from the device's target sample rate at construction and
 * recomputed on settings changes, except while a recording is being saved.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using ControlSuiteApplication.Services;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using Timer = System.Timers.Timer;

namespace ControlSuiteApplication.ViewModels.BlockadeFWMPlot
{
    public class BlockadeFwhmHistogramViewModel : IBlockadeFwhmHistogramViewModel
    {
        private System.Timers.Timer _renderTimer;
        private readonly IDevice _device;
        private IRecordingDetails _recordingDetails;
        private readonly TraceAnalysisState _traceAnalysisState;
        
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ResetRequested;
        public event EventHandler<double> FwhmPointAdded;
        public event EventHandler RenderRequested;
        public event EventHandler<double> FwhmThresholdChanged;
        
        public bool IsDisconnected { get; private set; }
        public double FwhmThreshold { get; private set; }
        private double _renderTimerInterval = 100; //ms
        public string PlotTitle { get; } = "FWHM";
        public string PlotXLabel { get; } = "Blockade FWHM [ms]";
        public string PlotYLabel { get; } = "Blockade Count";
        public int BinCount { get; } = 10;

        public BlockadeFwhmHistogramViewModel(TraceAnalysisState traceAnalysisState, 
            IPlotSynchronisationService plotSynchronisationService,
            IDevice device, IRecordingDetails recordingDetails)
        {
            _device = device;
            _device.ConnectionStatusChanged += _deviceConnectionStatusChanged;
            _device.DeviceSettingsChanged += _onDeviceSettingsChanged;
            _recordingDetails = recordingDetails;
            
            plotSynchronisationService.Register(this);
            plotSynchronisationService.RegisterAsPauseOnRecordingPause(this);
            plotSynchronisationService.RegisterAsPauseOnInvalidBlockadeRate(this);
            
            _renderTimer = new Timer(_renderTimerInterval);
            _renderTimer.Elapsed += _renderTimerElapsed;
            _traceAnalysisState = traceAnalysisState;
            // Computed before IsDisconnected is set; an unsupported sample rate throws here, and
            // the view model is not built.
            FwhmThreshold = _calculateNewFwhmThreshold(_device.DeviceSettings.TargetSampleRate_Hz);
            IsDisconnected = _device.ConnectionState != ControlSuiteDomain.ValueObjects.ConnectionStatusType.Connected;
        }

        private void _renderTimerElapsed(object sender, ElapsedEventArgs e)
        {
            RenderRequested?.Invoke(this, EventArgs.Empty);
        }
        
        private void _onBlockadeAdded(object sender, Blockade blockade)
        {
            // Takes the first duration whose factor is exactly 0.5; First throws
            // InvalidOperationException if a blockade has none. Example: 0.00012 s becomes 0.12.
            var fwhm_ms = blockade.Durations.Where(d => d.BlockadeMagnitudeFactor == 0.5).First()
                .Duration_s * 1000;
            FwhmPointAdded?.Invoke(this, fwhm_ms);
        }

        /// <summary>
        /// Maps the sample rate in Hz to a threshold: 125000 gives 0.04, while 250000 and 500000
        /// both give 0.02; any other rate throws.
        /// </summary>
        private double _calculateNewFwhmThreshold(double sampleRate)
        {
            switch (sampleRate)
            {
                case 125000:
                    return 0.04;
                case 250000:
                    return 0.02;
                case 500000:
                    return 0.02;
                default:
                    throw new Exception("Sample rate not supported");
            }
        }

        /// <summary>
        /// Reset only requests a clear; the threshold is not recomputed on connection changes.
        /// </summary>
        private void _deviceConnectionStatusChanged(object sender, ControlSuiteDomain.ValueObjects.ConnectionStatusType e)
        {
            Reset();
            IsDisconnected = _device.ConnectionState != ControlSuiteDomain.ValueObjects.ConnectionStatusType.Connected;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDisconnected)));
        }

        private void _onDeviceSettingsChanged(object sender, DeviceSettings newSettings)
        {
            if (_recordingDetails.CurrentRecordingState ==
                ControlSuiteDomain.Enums.RecordingState.Saving)
            {
                return;
            }
            // Recomputed from the new settings rather than from the device; an unsupported rate
            // throws from this handler before either event is raised, and FwhmThresholdChanged is
            // raised before ResetRequested.
            FwhmThreshold = _calculateNewFwhmThreshold(newSettings.TargetSampleRate_Hz);
            FwhmThresholdChanged?.Invoke(this, FwhmThreshold);
            ResetRequested?.Invoke(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// No clock is kept here; pausing only stops receiving blockades and stops the redraw
        /// timer.
        /// </summary>
        public void Pause()
        {
            _traceAnalysisState.BlockadeAdded -= _onBlockadeAdded;
            _renderTimer.Stop();
        }

        public void Start()
        {
            // Removing first keeps a single subscription if Start is called twice.
            _traceAnalysisState.BlockadeAdded -= _onBlockadeAdded;
            _traceAnalysisState.BlockadeAdded += _onBlockadeAdded;
            _renderTimer.Start();
        }

        /// <summary>
        /// Does nothing while saving; otherwise it only asks the view to clear, as there is no
        /// local state to zero.
        /// </summary>
        public void Reset()
        {
            if (_recordingDetails.CurrentRecordingState !=
                ControlSuiteDomain.Enums.RecordingState.Saving)
            {
                ResetRequested?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
