using System;
using System.Linq;
using System.Timers;
using CircularBuffer;
using ControlSuiteDomain.Entities;
using ControlSuiteDomain.Entities.Device;
using ControlSuiteDomain.Services;
using ControlSuiteDomain.ValueObjects;
using Timer = System.Timers.Timer;

namespace ControlSuiteApplication.ViewModels;

/// <summary>
/// Polls the trace baseline every 50 ms on a timer thread. It switches between Settled and
/// InDeviatedState and requests a Y rescale when the baseline settles at a new level.
/// </summary>
public class TraceTrackingManager : ITraceTrackingManager
{
    private const int BASELINE_TRACKER_INTERVAL = 50; // interval for baseline tracking, milliseconds
    private const int BASELINE_HISTORY_SIZE = 20; // for now, keep a record of the last 20 baseline values

    /// <summary>
    /// This is a fixed 0.2 jump from the reference baseline, in the same units as
    /// BaselineSignal_nA, which starts deviation tracking.
    /// </summary>
    private const float DEVIATED_STATE_THRESHOLD = 0.2f; // baseline deviation before state change

    private TraceAnalysisState _traceAnalysisState;
    private Timer _baselineTrackerTimer;
    private double _referenceBaseline = 0;
    private CircularBuffer<double> _baselineHistory;
    private CircularBuffer<double> _settledSignalHistory;

    private DateTime _lastDeviation;
    /// <summary>
    /// Tolerance for settling: the history spread must be under twice this value. It is relearned
    /// from the spread of the settled history.
    /// </summary>
    private double _dynamicNormalSpread = 0.2;

    private TraceTrackingState _traceTrackingState;
    private IDevice _device;

    public double CurrentBaseline { get; private set; }

    public bool IsSettled => _traceTrackingState == TraceTrackingState.Settled;

    public event EventHandler<double> RescaleRequired;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="traceAnalysis"></param>
    public TraceTrackingManager(TraceAnalysisState traceAnalysis, IDevice device)
    {
        _device = device;
        _device.ConnectionStatusChanged += _onConnectionStatusChanged;

        _traceAnalysisState = traceAnalysis;
        // The manager starts as Settled with no deviation time, so no rescale request is made
        // until the first deviation or reset.
        _traceTrackingState = TraceTrackingState.Settled;
        _baselineHistory = new CircularBuffer<double>(BASELINE_HISTORY_SIZE);
        _settledSignalHistory = new CircularBuffer<double>(BASELINE_HISTORY_SIZE);
        _referenceBaseline = _traceAnalysisState.CurrentTraceState?.BaselineSignal_nA ?? 0;
        CurrentBaseline = _referenceBaseline;

        // inialised the timer that will continuously check the baseline
        _baselineTrackerTimer = new Timer(BASELINE_TRACKER_INTERVAL);
        _baselineTrackerTimer.Elapsed += BaselineTrackerElapsed;
        _baselineTrackerTimer.Start();
    }

    /// <summary>
    /// The histories are replaced rather than cleared, so a timer tick already running keeps the
    /// old instance. Entering InDeviatedState with the time stamped now starts the 3-second
    /// fallback clock.
    /// </summary>
    public void ResetTracking()
    {
        _baselineHistory = new CircularBuffer<double>(BASELINE_HISTORY_SIZE);
        _settledSignalHistory = new CircularBuffer<double>(BASELINE_HISTORY_SIZE);
        _traceTrackingState = TraceTrackingState.InDeviatedState;
        _lastDeviation = DateTime.Now;
    }

    private void _onConnectionStatusChanged(object? sender, ConnectionStatusType status)
    {
        if (status != ConnectionStatusType.Connected)
            return;

        // reset the state upon adevice connection
        ResetTracking();
    }

    /// <summary>
    /// This runs on a thread-pool timer thread, not the UI thread, so RescaleRequired handlers are
    /// invoked off the UI thread.
    /// </summary>
    private void BaselineTrackerElapsed(object? sender, EventArgs e)
    {
        if (_device.ConnectionState == ConnectionStatusType.Connected)
        {
            if (_traceAnalysisState.CurrentTraceState == null) { return; }

            // obtain baseline from the trace analysis state
            CurrentBaseline = _traceAnalysisState.CurrentTraceState.BaselineSignal_nA;

            if (_traceTrackingState == TraceTrackingState.InDeviatedState)
            {
                _baselineHistory.PushBack(CurrentBaseline);

                // Once the history is full and its spread is within the normal range change state.
                if (_baselineHistory.IsFull && CalculateSpread(_baselineHistory) < _dynamicNormalSpread * 2)
                {
                    _traceTrackingState = TraceTrackingState.Settled;
                    RescaleRequired?.Invoke(this, CurrentBaseline);
                    _referenceBaseline = CurrentBaseline;
                }
                else if ((DateTime.Now - _lastDeviation).TotalSeconds > 3 && !_device.LidOpen) // Don't settle when lid is open, as that will effect the settling process.
                {
                    _traceTrackingState = TraceTrackingState.Settled;
                    RescaleRequired?.Invoke(this, CurrentBaseline);
                    _referenceBaseline = CurrentBaseline;
                }

            }
            else if (_traceTrackingState == TraceTrackingState.Settled)
            {
                _settledSignalHistory.PushBack(CurrentBaseline);

                // Update the dynamic spread based on the recent settled baseline history
                _dynamicNormalSpread = CalculateSpread(_settledSignalHistory);

                // If the deviation between recented baseline value and the last used one is
                // more than the normal allowed spread, change states to chasing.
                if (Math.Abs(_referenceBaseline - CurrentBaseline) > DEVIATED_STATE_THRESHOLD)
                {
                    _traceTrackingState = TraceTrackingState.InDeviatedState;
                    _lastDeviation = DateTime.Now;
                    // Each episode judges its settling on its own values only.
                    _baselineHistory = new CircularBuffer<double>(BASELINE_HISTORY_SIZE);
                }

            }

        }

    }

    /// <summary>
    /// Max and Min enumerate the buffer, which is never empty here because a value is always pushed
    /// just before the call.
    /// </summary>
    private double CalculateSpread(CircularBuffer<double> buffer)
    {
        return Math.Abs(buffer.Max() - buffer.Min());
    }

    private enum TraceTrackingState
    {
        InDeviatedState,
        Settled
    }

}
