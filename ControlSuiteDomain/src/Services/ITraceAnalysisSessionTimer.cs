namespace ControlSuiteDomain.Services;
using System;

/// <summary>
/// Timer to track how long Nanopore Control Suite has been in its trace analysis session.
/// </summary>
public interface ITraceAnalysisSessionTimer
{
    /// <summary>
    /// RecordingDetails compares this against 16 minutes on each TickPeriodElapsed;
    /// StopAndResetTimer must bring it below that to stop further warnings.
    /// </summary>
    TimeSpan ElapsedTime { get; }
    /// <summary>
    /// Pauses the timer.
    /// Used to measure the timer continously.
    /// </summary>
    void PauseTimer();

    /// <summary>
    /// Starts and restarts the timer.
    /// </summary>
    void StartTimer();

    /// <summary>
    /// Event triggered when tick-period has passed between the last event handler trigger and now.
    /// </summary>
    event EventHandler TickPeriodElapsed;

    /// <summary>
    /// Stops and resets the timer.
    /// </summary>
    void StopAndResetTimer();
}
