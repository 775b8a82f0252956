using System;
using System.ComponentModel;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Entities.Recordings;
using ControlSuiteDomain.Services;
using ControlSuiteApplication.Services;
using RpsCommonDomain.TraceAnalysis.DataStructures;
using ControlSuiteDomain.Enums;

namespace ControlSuiteApplication.ViewModels
{
    /// <summary>
    /// Feeds filtered device samples into a circular plot buffer. It relays resize and rescale
    /// requests to the view and holds off rescale and reset while a recording runs.
    /// </summary>
    public class TracePlotViewModel : ITracePlotViewModel
    {
        private readonly IDevice _device;
        private IRecordingDetails _recordingDetails;
        private ITraceTrackingManager _traceTrackingManager;
        private ITraceAxisZoomManager _zoomManager;
        private CircularTimeSeriesBuffer _plotBuffer;

        #region Properties

        public ITraceAxisZoomManager ZoomManager => _zoomManager;
        public ITraceTrackingManager TraceTrackingManager => _traceTrackingManager;
        public CircularTimeSeriesBuffer PlotBuffer => _plotBuffer;

        // Exposes a stable baseline for cursor positioning.
        // Primary source: the tracker value once it has settled.
        // Fallback: the mean of the recently plotted samples.
        public double CurrentBaselineEstimate
        {
            get
            {
                // When the tracker has settled and produced a real value, use it directly.
                if (_traceTrackingManager.IsSettled &&
                    _traceTrackingManager.CurrentBaseline != 0)
                {
                    return _traceTrackingManager.CurrentBaseline;
                }

                // Fall back to the mean of the recently plotted samples when the
                // tracker is still settling, disconnected, or has not yet initialised.
                return _meanOfRecentlyPlottedSamples();
            }
        }

        /// <summary>
        /// Computes the mean of the most recently plotted samples (up to a quarter second's worth at
        /// the current target sample rate). This scales correctly with any sample-rate change.
        /// Returns 0 if no samples have been written yet.
        /// </summary>
        private double _meanOfRecentlyPlottedSamples()
        {
            var buffer = _plotBuffer.DataBuffer;
            // WrittenSampleCount can exceed the buffer length after a wrap, so it is clamped to
            // the number of slots that actually hold data.
            int available = Math.Min(_plotBuffer.WrittenSampleCount, buffer.Length);

            if (available == 0)
                return 0;

            // Use roughly 250 ms of the most recent data (quarter of target sample rate),
            // clamped to what is actually available.
            int averageCount = Math.Max(
                Math.Min((int)(_device.DeviceSettings.TargetSampleRate_Hz / 4), available), 1);

            // Read from the write-head position (last written sample).
            int writeHead = Math.Min(_plotBuffer.CurrentIndex, buffer.Length);

            double total = 0;
            for (int i = 1; i <= averageCount; i++)
            {
                // This walks backwards from the write head and wraps to the end of the array. With
                // a head of 2 and length 10, i = 3 reads index 9.
                int src = writeHead - i;
                if (src < 0)
                    src += buffer.Length;
                total += buffer[src];
            }

            return total / averageCount;
        }

        #endregion

        #region ValueChanged Handlers

        private void ZoomChangedHandler(object? sender, ZoomChangeEventArgs e)
        {
            if (e.Axis == Axis.X)
            {
                // An X zoom changes how many seconds are shown, so the buffer is resized for rate
                // times zoom before the view rescales.
                _plotBuffer.Resize(_device.DeviceSettings.TargetSampleRate_Hz, _zoomManager.XZoom);
                XAxisRescaleRequired?.Invoke(this, EventArgs.Empty);
            }
            else if (e.Axis == Axis.Y)
            {
                // A Y zoom re-centres the view on the tracker's current baseline, even while the
                // tracker is not settled.
                YAxisRescaleRequired?.Invoke(this, _traceTrackingManager.CurrentBaseline);
            }
        }

        /// <summary>
        /// Called when the sample rate has changed
        /// </summary>
        /// <param name="newSettings"></param>
        private void DeviceSettingsChanged(object? sender, DeviceSettings newSettings)
        {
            // Ignore this while a recording is in progress
            if (_recordingDetails.CurrentRecordingState == RecordingState.RecordingInProgress)
                return;

            // As the sample rate has changed, the plot buffer needs to be redimensioned
            _plotBuffer.SampleRateChange(newSettings.TargetSampleRate_Hz, _zoomManager.XZoom);

            // let anyone interested know if the x axis needs to be rescaled.
            XAxisRescaleRequired?.Invoke(this, EventArgs.Empty);
        }

        private void _filteredSamplesArrivedHandler(object? sender, float[] filteredSamples)
        {
            _plotBuffer.AppendSamples(filteredSamples);
        }

        #endregion

        #region Constructor

        public TracePlotViewModel(IDevice device, 
            ITraceTrackingManager traceTrackingManager,
            ITraceAxisZoomManager zoomManager,
            IPlotSynchronisationService plotSynchronisationService,
            IRecordingDetails recordingDetails)
        {
            _zoomManager = zoomManager;
            _device = device;
            _traceTrackingManager = traceTrackingManager;
            _recordingDetails = recordingDetails;

            // The buffer starts sized from the sample rate at construction time. Later rate
            // changes go through DeviceSettingsChanged.
            _plotBuffer = new CircularTimeSeriesBuffer(_device.DeviceSettings.TargetSampleRate_Hz);

            // Link the plotbuffers buffersResized event with the tracePlotViewModelBuffersResized event.
            // The plot buffers are resized when the timeseries buffers are.
            _plotBuffer.BuffersResized += (s, e) => PlotBufferResized?.Invoke(this, e);

            // Link the plotbuffers samples wrapped around event with the XAxisRescaleRequired event.
            // We need to rescale the xaxis whenever the plot buffers wrap around.
            _plotBuffer.WrappedAround += (s, e) => XAxisRescaleRequired?.Invoke(this, e);

            // Rescale the plot if the device settings have changed (eg sampleRateChange)
            _device.DeviceSettingsChanged += DeviceSettingsChanged;

            // rescale the yaxis whenver the trace tracking manager lets us know its a good time to do so.
            _traceTrackingManager.RescaleRequired += (s, baseline) =>
            {
                // Ignore rescale requests while a recording is in progress
                if (_recordingDetails.CurrentRecordingState == RecordingState.RecordingInProgress)
                return;

                YAxisRescaleRequired?.Invoke(this, baseline);
            };

            _zoomManager.ZoomChanged += ZoomChangedHandler;

            // Registration is the last step so the service sees a fully wired instance.
            plotSynchronisationService.Register(this);
        }

        #endregion

        #region Events
        public event PropertyChangedEventHandler? PropertyChanged;

        public event EventHandler? PlotBufferResized;

        public event EventHandler<double>? YAxisRescaleRequired;

        public event EventHandler? XAxisRescaleRequired;

        #endregion

        #region Public Methods

        /// <summary>
        /// Pause only detaches the sample handler. Buffer contents and zoom are kept, so Start
        /// continues where the plot stopped.
        /// </summary>
        public void Pause()
        {
            // Unsubscribe from the device samples. Now their is no flow into the plotbuffers,
            // which in turn means the graph will stop updating.
            _device.FilteredSamplesReceived -= _filteredSamplesArrivedHandler;
        }

        public void Start()
        {
             // On start event, reset the y axis scaling.
             YAxisRescaleRequired?.Invoke(this, _traceTrackingManager.CurrentBaseline);

            // Subscribe to the device - Samples will flow into the plotbuffers, updating the plot.
            // Important we first unsubscribe to make sure the subscribe only occurs once.
            _device.FilteredSamplesReceived -= _filteredSamplesArrivedHandler;
            _device.FilteredSamplesReceived += _filteredSamplesArrivedHandler;
        }

        /// <summary>
        /// Resets the plot to its starting point.
        /// </summary>
        public void Reset()
        {
            // Don't Reset if recording is in progress, as the graph will destroy saved data
            if (_recordingDetails.CurrentRecordingState != RecordingState.RecordingInProgress)
            {
                // The order matters: clear the buffer, restart the tracker in the deviated state,
                // then tell the view to resize and rescale. The Y rescale uses 0 because the
                // baseline is unknown until the tracker settles again.
                _plotBuffer.StartFromZero();
                _traceTrackingManager.ResetTracking();
                PlotBufferResized?.Invoke(this, EventArgs.Empty);
                XAxisRescaleRequired?.Invoke(this, EventArgs.Empty);
                YAxisRescaleRequired?.Invoke(this, 0);
            }

        }
        #endregion
    }
}
