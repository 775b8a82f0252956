using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RpsCommonDomain.TraceAnalysis.DataStructures;

namespace ControlSuiteDomain.Entities
{
    /// <summary>
    /// Holds the found pulse events and their rate in events per minute, where null means too high
    /// to be real.
    /// </summary>
    public class TraceAnalysisState
    {
        /// <summary>
        /// The short window gives the rate when events are dense; the long window smooths the rate
        /// when they are sparse.
        /// </summary>
        private Queue<double> _shortWindowBlockadeTimeStamps_Seconds = new Queue<double>();
        private Queue<double> _longWindowBlockadeTimeStamps_Seconds = new Queue<double>();
        private object _blockadeFoundEventHandlerLock = new object();
        private object _traceStateUpdatedEventHandlerLock = new object();

        // To potentially be raised on a worker thread - Counting on consumers to ensure thread-safety
        public event EventHandler<TraceState>? TraceStateUpdated;

        // To potentially be raised on a worker thread - Counting on consumers to ensure thread-safety
        public event EventHandler<Blockade>? BlockadeAdded;

        // To potentially be raised on a worker thread - Counting on consumers to ensure thread-safety
        public event EventHandler? BlockadesCleared;

        // To potentially be raised on a worker thread - Counting on consumers to ensure thread-safety
        public event EventHandler<int?>? BlockadeRateChanged;

        public TraceAnalysisState()
        {
            Blockades = new List<Blockade>();
            CurrentTraceState = null;
            BlockadeRate = 0;
        }

        public List<Blockade> Blockades { get; }

        public TraceState? CurrentTraceState { get; private set; }

        public int? BlockadeRate { get; private set; }

        public void AddBlockade(Blockade blockade, float sampleRate_Hz)
        {
            // Start time is taken from the sample index as one-based, e.g. index 249999 at 250 kHz
            // gives 1.0 s.
            double startTimeSeconds = (blockade.BlockadeStartIndex + 1) / sampleRate_Hz;
            _shortWindowBlockadeTimeStamps_Seconds.Enqueue(startTimeSeconds);
            _longWindowBlockadeTimeStamps_Seconds.Enqueue(startTimeSeconds);

            _updateBlockadeRate(startTimeSeconds);

            // A pulse event found while the rate is null is counted in the windows but not kept or
            // announced.
            if (BlockadeRate is not null)
            {
                Blockades.Add(blockade);
                _onBlockadeAdded(blockade);
            }
        }

        public void UpdateTraceState(TraceState currentState)
        {
            CurrentTraceState = currentState;
            // Recomputing on each state update lets the rate decay while no pulse events arrive.
            _updateBlockadeRate(currentState.SampleTime_s);
            _onTraceStateUpdated(currentState);
        }

        public void Reset()
        {
            Blockades.Clear();
            _shortWindowBlockadeTimeStamps_Seconds.Clear();
            _longWindowBlockadeTimeStamps_Seconds.Clear();
            BlockadeRate = 0;
            // The rate change is always raised here, even if the rate was already 0.
            _onBlockadeRateChanged(BlockadeRate);
            // To potentially be raised on a worker thread - Counting on consumers to ensure thread-safety
            BlockadesCleared?.Invoke(this, EventArgs.Empty);
        }

        private const double SHORT_WINDOW_PERIOD_SECONDS = 10.0;
        private const double LONG_WINDOW_PERIOD_SECONDS = 60.0;
        private const double SECONDS_PER_MINUTE = 60.0;
        /// <summary>
        /// Not used by this class.
        /// </summary>
        private const double FEASIBLE_BLOCKADE_RATE = 10000;
        private const double INVALID_BLOCKADE_RATE = 12500;
        private const int SHORT_WINDOW_MINIMUM_BLOCKADES = 5;

        private static void _pruneOldBlockadeTimeStamps(Queue<double> blockadeTimeStamps_Seconds, double windowStart_Seconds)
        {
            // The timestamps are queued in the order each blockade was found, so only the oldest ones need checking.
            while (blockadeTimeStamps_Seconds.Count > 0 && blockadeTimeStamps_Seconds.Peek() < windowStart_Seconds)
            {
                blockadeTimeStamps_Seconds.Dequeue();
            }
        }

        private static double _shortWindowRate(int blockadeCount)
        {
            // Events in 10 s scaled to a minute, e.g. 5 events give 30 per minute.
            return blockadeCount / SHORT_WINDOW_PERIOD_SECONDS * SECONDS_PER_MINUTE;
        }

        private void _updateBlockadeRate(double currentTime_Seconds)
        {
            _pruneOldBlockadeTimeStamps(_shortWindowBlockadeTimeStamps_Seconds, currentTime_Seconds - SHORT_WINDOW_PERIOD_SECONDS);
            _pruneOldBlockadeTimeStamps(_longWindowBlockadeTimeStamps_Seconds, currentTime_Seconds - LONG_WINDOW_PERIOD_SECONDS);

            int totalRecentBlockades = _shortWindowBlockadeTimeStamps_Seconds.Count;
            double shortWindowRate = _shortWindowRate(totalRecentBlockades);
            int? newBlockadeRate;
            // 12500 per minute is about 2084 events in the short window; above that the rate is
            // null.
            if (shortWindowRate >= INVALID_BLOCKADE_RATE)
            {
                newBlockadeRate = null;
            }
            else if (totalRecentBlockades >= SHORT_WINDOW_MINIMUM_BLOCKADES)
            {
                newBlockadeRate = (int)shortWindowRate;
            }
            else
            {
                // We retain the assumption that the entire trace started with zero blockades.
                // No blockade was ever found before the first sample in the ADC signal, right?
                const double longWindowFullOccupancySeconds = LONG_WINDOW_PERIOD_SECONDS;
                // Before 10 s the divisor is held at 10 s and after 60 s at 60 s. Example: 3
                // events at 30 s give 6 per minute.
                double longWindowOccupiedSeconds = Math.Min(longWindowFullOccupancySeconds, Math.Max(currentTime_Seconds, SHORT_WINDOW_PERIOD_SECONDS));
                double longWindowRate = _longWindowBlockadeTimeStamps_Seconds.Count / longWindowOccupiedSeconds * SECONDS_PER_MINUTE;
                // Note that we always assume the current blockade was added to the long window checking above, so we have to account
                // for that by adding +1 to current number of blockades (or else clip the rate to the very "valid" shortWindow rate at 5 blockades).
                newBlockadeRate = (int)Math.Min(longWindowRate, _shortWindowRate(totalRecentBlockades + 1));
            }

            // Update our blockade rate and let anyone listening know we had to update...
            if (newBlockadeRate == BlockadeRate) { return; }
            BlockadeRate = newBlockadeRate;
            _onBlockadeRateChanged(BlockadeRate);
        }

        // To potentially be raised on a worker thread - Counting on consumers to ensure thread-safety
        private void _onBlockadeAdded(Blockade blockade)
        {
            // Handlers run on a thread-pool thread; the lock keeps them one at a time but does not
            // guarantee order.
            Task.Run(() =>
            {
                lock (_blockadeFoundEventHandlerLock)
                {
                    BlockadeAdded?.Invoke(this, blockade);
                }
            });
        }

        // To potentially be raised on a worker thread - Counting on consumers to ensure thread-safety
        private void _onBlockadeRateChanged(int? rate)
        {
            // Raised on the caller's thread, not through Task.Run.
            BlockadeRateChanged?.Invoke(this, rate);
        }

        private void _onTraceStateUpdated(TraceState newState)
        {
            Task.Run(() =>
            {
                lock (_traceStateUpdatedEventHandlerLock)
                {
                    TraceStateUpdated?.Invoke(this, newState);
                }
            });
        }
    }
}
