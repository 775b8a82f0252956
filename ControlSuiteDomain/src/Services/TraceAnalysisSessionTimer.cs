/*
 * Measures session time with a Stopwatch and raises TickPeriodElapsed about every 99 ms while
 * running, plus once on pause and once on reset. A private state enum makes start, pause and reset
 * ignore calls that would not change the state.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace ControlSuiteDomain.Services
{
    public class TraceAnalysisSessionTimer : ITraceAnalysisSessionTimer
    {
        private TimerState _currentTimerState = TimerState.NotStarted;
        private System.Diagnostics.Stopwatch _stopWatch;
        private Timer _timer;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so handlers run off the
        /// caller's thread.
        /// </summary>
        private void _timerTick(object? sender, ElapsedEventArgs args)
        {
            TickPeriodElapsed?.Invoke(this, EventArgs.Empty);
        }

        private enum TimerState
        {
            NotStarted,
            Running,
            Paused,
        }

        public TraceAnalysisSessionTimer()
        {
            _stopWatch = new System.Diagnostics.Stopwatch();
            _timer = new Timer(TimeSpan.FromMilliseconds(99).TotalMilliseconds);
            _timer.Elapsed += _timerTick;
        }

        public event EventHandler? TickPeriodElapsed;

        public TimeSpan ElapsedTime
        {
            get { return _stopWatch.Elapsed; }
        }

        /// <summary>
        /// From Paused this resumes, and the Stopwatch keeps the time counted before the pause.
        /// </summary>
        public void StartTimer()
        {
            if (_currentTimerState == TimerState.Running)
            {
                return;
            }

            _currentTimerState = TimerState.Running;
            _stopWatch.Start();
            _timer.Start();
        }

        public void PauseTimer()
        {
            if (_currentTimerState != TimerState.Running)
            {
                return;
            }

            _currentTimerState = TimerState.Paused;
            _stopWatch?.Stop();
            _timer.Stop();
            // Raises one tick after stopping, once ElapsedTime no longer changes.
            TickPeriodElapsed?.Invoke(this, EventArgs.Empty);
        }

        public void StopAndResetTimer()
        {
            if (_currentTimerState == TimerState.NotStarted)
            {
                return;
            }

            _stopWatch.Stop();
            _stopWatch.Reset();
            // Detaches and disposes the old timer, then builds a new one, so the old timer can no
            // longer reach _timerTick; the final tick sees ElapsedTime at zero.
            _timer.Elapsed -= _timerTick;
            _timer.Dispose();
            _timer = new Timer(TimeSpan.FromMilliseconds(99).TotalMilliseconds);
            _timer.Elapsed += _timerTick;
            _currentTimerState = TimerState.NotStarted;
            TickPeriodElapsed?.Invoke(this, EventArgs.Empty);
        }
    }
}
