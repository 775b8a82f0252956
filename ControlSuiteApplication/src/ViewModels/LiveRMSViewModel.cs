/*
 * Shows the trace analysis noise level in picoamps and limits how often the view is told to
 * refresh it. Every hundredth TraceStateUpdated event raises PropertyChanged for Value, which is
 * computed fresh on each read.
 */
using System;
using System.ComponentModel;
using ControlSuiteDomain.Entities;
using RpsCommonDomain.TraceAnalysis.DataStructures;

namespace ControlSuiteApplication.ViewModels
{
    public class LiveRMSViewModel : ILiveDevicePropertyViewModel, INotifyPropertyChanged
    {
        private int _traceStateUpdateCount;
        private TraceAnalysisState _traceAnalysisState;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// nA times 1000 gives pA, rounded to two places: 0.01234 nA gives "12.34", and a missing
        /// trace state gives "0.00".
        /// </summary>
        public string Value => Math.Round(_traceAnalysisState.CurrentTraceState?.AverageNoiseSignal_nA * 1000 ?? 0, 2).ToString("0.00");
        public string Heading { get; } = "RMS";
        public string Unit { get; } = "pA";

        public LiveRMSViewModel(TraceAnalysisState traceAnalysisState)
        {
            _traceAnalysisState = traceAnalysisState;
            _traceAnalysisState.TraceStateUpdated += (sender, args) =>
            {
                // Notify of change only every 100th time
                _traceStateUpdateCount++;
                // Only the 100th, 200th and later multiples notify, so a view misses at most 99
                // updates.
                if (_traceStateUpdateCount % 100 == 0)
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            };
        }
    }
}
